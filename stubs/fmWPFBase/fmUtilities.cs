// Stand-in for the hyperDENT host framework (fmUtilities), not this project's code.
using System;
using System.IO;

namespace fmUtilities
{
    public static class PathUtil
    {
        /// <summary>A file in a folder given relative to the program's folder.</summary>
        public static string GetAbsolutePath(string relativeDirectory, string fileName)
        {
            return GetCombinedPath(AppDomain.CurrentDomain.BaseDirectory, Path.Combine(relativeDirectory, fileName));
        }

        public static string GetCombinedPath(string directory, string relativePath)
        {
            return Path.GetFullPath(Path.Combine(directory, relativePath.Replace('\\', Path.DirectorySeparatorChar)));
        }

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

namespace fmUtilities
{
    public static class CommonUtil
    {
        /// <summary>True when the object, or the type it is, derives from the base type.</summary>
        public static bool IsFromBaseType(Type baseType, object obj)
        {
            Type type = obj as Type;
            return type != null ? baseType.IsAssignableFrom(type) : baseType.IsInstanceOfType(obj);
        }
    }

    public static class StringUtil
    {
        public static string GetFormattedText(decimal value, int decimals)
        {
            return Math.Round(value, decimals).ToString("F" + decimals, System.Globalization.CultureInfo.CurrentCulture);
        }
    }

    public static class FileSystemUtil
    {
        /// <summary>The stand-in resolves no Windows shortcuts: a file is no shortcut.</summary>
        public static bool ResolveShortcutFile(string file, ref string resultFilename)
        {
            return false;
        }
    }

    public static class GraphicsUtil
    {
        public static System.Drawing.Icon ImageToIcon(System.Drawing.Bitmap bitmap)
        {
            return bitmap != null ? System.Drawing.Icon.FromHandle(bitmap.GetHicon()) : null;
        }
    }
}
