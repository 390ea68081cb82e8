// Stand-in for SFB (Unity Standalone File Browser): the host's native file dialogs.
// A dialog prints its title and reads the chosen path from the program's standard input (one line; an empty line cancels).
using System;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        public static void OpenFilePanelAsync(string title, string directory, string extension, bool multiselect, Action<string[]> cb)
        {
            var path = ReadPath(title);
            cb(string.IsNullOrEmpty(path) ? new string[0] : new[] { path });
        }

        public static void SaveFilePanelAsync(string title, string directory, string defaultName, string extension, Action<string> cb)
        {
            cb(ReadPath(title) ?? "");
        }

        private static string ReadPath(string title)
        {
            Console.WriteLine(title);
            return Console.ReadLine();
        }
    }
}
