/*
 * Shared helpers: routed commands for the main window, application data paths, file name cleanup,
 * display ordering of attribute sets, splitting of schema-qualified names and MD5 hashing of
 * files. Neither path property creates the folder, so EnsureAppDataFolderExists should run before
 * settings are written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DatabaseNoteTaker.Model;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Security.Cryptography;
namespace DatabaseNoteTaker
{
    public static class Command
    {
        // These commands must be in the window that uses it (see MainWindow.xaml)
        public static readonly RoutedUICommand Publish = new RoutedUICommand("Publish project", "Publish", typeof(MainWindow));
        public static readonly RoutedUICommand LoadComments = new RoutedUICommand("Load comments", "LoadComments", typeof(MainWindow));
    }
}

namespace DatabaseNoteTaker.Misc
{
    class Utils
    {
        public static string LicenseValidationKey = @"LICENSE_VALIDATION_KEY_PLACEHOLDER";

        private static readonly char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
        internal static string ReplaceInvalidFilenameChars(string name)
        {
            // Each character is mapped on its own, so the length is kept; with ':' and '?'
            // invalid, "a:b?" becomes "a_b_".
            return new string(name.Select(ch => invalidFileNameChars.Contains(ch) ? '_' : ch).ToArray());
        }

        public static string AppDataFolder
        {
            get
            {
                // Recomputed on each access and joined with a forward slash rather than
                // Path.Combine.
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"/DatabaseNoteTaker";
            }
        }

        public static string AppSettingsFilename
        {
            get
            {
                return AppDataFolder + @"/settings.xml";
            }
        }

        public static void EnsureAppDataFolderExists()
        {
            var folder = AppDataFolder;
            // Directory.CreateDirectory would also create any missing parent folders.
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Sort for UI: Sort on sort order, then name
        /// </summary>
        /// <param name="attributeValuesList"></param>
        /// <returns></returns>
        internal static List<AttributeValues> SortAttributesForUI(AttributeValuesList attributeValuesList)
        {
            var sorted = attributeValuesList.Values.ToList();
            sorted.Sort((x, y) =>
            {
                // sortOrder counts only when both sides have it; it is parsed as int, so 2 sorts
                // before 10, and int.Parse throws on non-numeric text.
                if (x.ContainsKey("sortOrder") &&
                    y.ContainsKey("sortOrder"))
                {
                    var cc = int.Parse(x["sortOrder"]).CompareTo(int.Parse(y["sortOrder"]));
                    if (cc != 0) return cc;
                }
                // Ties on sortOrder, or a missing sortOrder on either side, fall back to a
                // culture-sensitive name comparison.
                return string.Compare(x["name"], y["name"]);
            });
            return sorted;
        }


        internal static string[] separateSchemaAndObject(string objectName)
        {
            // Splits at the first dot only: "dbo.Orders" gives ["dbo", "Orders"], "a.b.c" gives
            // ["a", "b.c"], and a name without a dot yields one element, so callers must check the
            // length.
            int dotPos = objectName.IndexOf('.');
            if (dotPos < 0)
            {
                return new string[] { objectName };
            }
            else
            {
                return new string[] { objectName.Substring(0, dotPos), objectName.Substring(dotPos + 1) };
            }
        }


        internal static string GenerateMD5ofFile(string filename)
        {
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                // Reads the whole file into memory; each hash byte then becomes two lowercase hex
                // digits, giving 32 characters.
                var ba = md5.ComputeHash(File.ReadAllBytes(filename));
                var res = new StringBuilder();
                for (var i = 0; i < ba.Length; i++)
                {
                    res.Append(ba[i].ToString("x2"));
                }
                return res.ToString();
            }
        }
    }
}
