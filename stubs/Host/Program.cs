// Stands in for the host page, the CRM form's script and the Silverlight plug-in: the program's
// start. It reads the settings, starts ERDDiagram.App as the plug-in does and feeds the lines of
// standard input to a HostSession, which prints what happened.
using System;
using System.Collections.Generic;

namespace Host
{
    public static class Program
    {
        /// <summary>Settings: --id GUID (else ERD_ID; none: no "id" init parameter; an empty --id passes an empty id, as an unsaved record's form does), --server URL (else CRM_URL, else http://127.0.0.1:5555).</summary>
        public static int Main(string[] args)
        {
            string id = Environment.GetEnvironmentVariable("ERD_ID");
            if (id == "") id = null;
            string server = Environment.GetEnvironmentVariable("CRM_URL");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--id") id = args[i + 1];
                else if (args[i] == "--server") server = args[i + 1];
                else { Console.Error.WriteLine("usage: Host [--id GUID] [--server URL]"); return 2; }
            }
            var initParams = new Dictionary<string, string>();
            if (id != null) initParams["id"] = id;
            var session = new HostSession(Console.In, Console.Out, string.IsNullOrEmpty(server) ? "http://127.0.0.1:5555" : server);
            session.Start(() => new ERDDiagram.App(), initParams);
            string line;
            while (!session.HasQuit && (line = Console.In.ReadLine()) != null) session.Run(line);
            return 0;
        }
    }
}
