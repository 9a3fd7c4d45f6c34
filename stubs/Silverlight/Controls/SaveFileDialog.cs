// Stands in for the Silverlight 5 runtime (System.Windows.Controls.SaveFileDialog): a dialog stand-in.
// ShowDialog asks for a path on the console (an empty line or the end of input cancels); OpenFile
// creates the chosen file.
using System.IO;

namespace System.Windows.Controls
{
    public sealed class SaveFileDialog
    {
        private string _path;

        public string Filter { get; set; }

        /// <summary>The chosen file's name without its folders.</summary>
        public string SafeFileName { get { return _path == null ? "" : Path.GetFileName(_path); } }

        public bool? ShowDialog()
        {
            Console.Out.Write("Save as (" + Filter + "), path or empty line to cancel: ");
            Console.Out.Flush();
            string line = Console.In.ReadLine();
            bool chosen = !string.IsNullOrWhiteSpace(line);
            if (chosen) _path = line.Trim();
            Console.Out.WriteLine(chosen ? _path : "(cancelled)");
            return chosen;
        }

        public Stream OpenFile()
        {
            return File.Create(_path);
        }
    }
}
