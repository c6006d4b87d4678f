/*
 * Thin wrappers over System.IO that read or write a whole file and report the application base
 * folder.
 */
using System;
using System.IO;

namespace Simplify.Core.Helpers
{
    public static class FileHelper
    {
        public static string GetCurrentPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
        public static string ReadAllTextFromFile(string fileName)
        {
            if (File.Exists(fileName))
            {
                return File.ReadAllText(fileName);
            }
            // A missing file gives an empty string instead of an exception; ReadAllLinesFromFile
            // below has no such check and throws.
            return "";
        }
        public static string[] ReadAllLinesFromFile(string fileName)
        {
            return File.ReadAllLines(fileName);
        }
        public static bool WriteAllText(string fileName, string content)
        {
            try
            {
                File.WriteAllText(fileName, content);
                return true;
            }
            catch (Exception)
            {
                // Every exception, such as a denied or bad path, becomes false.
                return false;
            }
        }
    }
}
