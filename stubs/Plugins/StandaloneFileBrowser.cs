// Stand-in for the file-browser plugin SFB.StandaloneFileBrowser: the panels HeaderPanel opens.
// Prints the title and reads the path typed on standard input (Console.In, read on each call);
// an empty line or the end of input is cancel.
using System;

namespace SFB
{
    public static class StandaloneFileBrowser
    {
        // Answers the chosen file as a file:// URL with spaces as %20; cancel answers { "" }.
        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            string path = Ask(title, "Path of the ." + extension + " file to open (empty line = cancel):");
            return new[] { path == "" ? "" : "file://" + path.Replace(" ", "%20") };
        }

        // Answers the path typed; cancel answers "".
        public static string SaveFilePanel(string title, string defaultName, string directory, string extension)
        {
            return Ask(title, "Path of the ." + extension + " file to save (empty line = cancel):");
        }

        static string Ask(string title, string prompt)
        {
            Console.WriteLine(title);
            Console.WriteLine(prompt);
            return Console.In.ReadLine() ?? "";
        }
    }
}
