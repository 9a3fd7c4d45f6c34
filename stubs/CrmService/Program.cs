// Stands in for the CRM 2011 Organization service. Starts the stand-in on 127.0.0.1 at the port given
// as the first argument, else in CRM_PORT, else 5555, serving the data in crmdata.xml beside it.
using System;
using System.IO;
using System.Threading;

namespace CrmService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("CRM_PORT") ?? "5555";
            using (var service = new OrganizationService(int.Parse(port), Path.Combine(AppContext.BaseDirectory, "crmdata.xml")))
            {
                Console.WriteLine("CRM 2011 Organization service stand-in at " + service.Url + OrganizationService.ServicePath);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
