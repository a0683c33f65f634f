// Stand-in for the StandaloneFileBrowser plugin: its file panels ask for a path on the console.
using System;

namespace SFB
{
    public static class StandaloneFileBrowser
    {
        // An empty line, or the end of input, is a cancel: no paths.
        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            string ruta = Preguntar(title, extension);
            return string.IsNullOrEmpty(ruta) ? new string[0] : new[] { ruta };
        }

        // A cancel gives an empty string.
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            return Preguntar(title + " (" + defaultName + ")", extension) ?? "";
        }

        static string Preguntar(string titulo, string extension)
        {
            Console.WriteLine(titulo + " [." + extension + "]: ruta, o línea vacía para cancelar");
            return Console.ReadLine()?.Trim();
        }
    }
}
