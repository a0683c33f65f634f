// Stand-in for the Ookii.Dialogs plugin: its open and save dialogs ask for a path on the console.
using System;

namespace Ookii.Dialogs
{
    public class VistaFileDialog
    {
        public string Title { get; set; }
        public string FileName { get; set; }

        // An empty line, or the end of input, is a cancel.
        public bool ShowDialog()
        {
            Console.WriteLine(Title);
            string ruta = Console.ReadLine()?.Trim();
            if (string.IsNullOrEmpty(ruta)) return false;
            FileName = ruta;
            return true;
        }
    }

    public class VistaOpenFileDialog : VistaFileDialog { }

    public class VistaSaveFileDialog : VistaFileDialog { }
}
