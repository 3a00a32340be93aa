// Stand-in for the hyperDENT host framework (fmUtilities), not this project's code.
using System;
using System.IO;

namespace fmUtilities
{
    public static class PathUtil
    {
        public static string RelativePathTo(string fromDirectory, string toPath)
        {
            string from = Normalize(fromDirectory);
            if (!from.EndsWith(Path.DirectorySeparatorChar.ToString()))
                from += Path.DirectorySeparatorChar;
            Uri relative = new Uri(from).MakeRelativeUri(new Uri(Normalize(toPath)));
            if (relative.IsAbsoluteUri)
                return toPath;
            return Uri.UnescapeDataString(relative.ToString()).Replace('/', Path.DirectorySeparatorChar);
        }

        public static bool HasFolderWritePermission(string folder)
        {
            try
            {
                using (File.Create(Path.Combine(folder, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                {
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string Normalize(string path)
        {
            return Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar));
        }
    }

    public static class StringExtensions
    {
        public static bool EqualsNonCaseSensitive(this string text, string other)
        {
            return string.Equals(text, other, StringComparison.OrdinalIgnoreCase);
        }

        public static string[] SeperateString(this string text, char separator)
        {
            return text?.Split(separator);
        }
    }
}
