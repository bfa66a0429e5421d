/*
 * Static file helpers under a fixed base directory. They create directories, write files through a
 * temporary file, delete and test files, list a directory, and turn marker files on or off,
 * logging each call through onConsole.
 */
using System;
using System.IO;

namespace SOLNOTEC.Support
{
    public class SOLNOTECFile
    {
        public const string getSOLNOTECDirectory = "/user/Data/ThirdParty/SOLNOTEC/";
        public const string getSOLNOTECLogger = "/user/Data/ThirdParty/SOLNOTEC/logs/";
        public const string tempExtension = ".tmp";

        /// <summary>
        /// An optional log sink shared by every caller of these static methods.
        /// </summary>
        public static Action<string> onConsole;

        public static void checkDirectory()
        {
            onConsole?.Invoke(aa.hm(-825084567));
            DirectoryInfo baseDirectory = new DirectoryInfo(getSOLNOTECDirectory);
            // When the base directory exists nothing else is checked, so the log directory is only
            // created here together with a missing base.
            if (baseDirectory.Exists) return;

            DirectoryInfo logDirectory = new DirectoryInfo(getSOLNOTECLogger);
            // The log directory lies inside the base, and Create also makes missing parents, so
            // the base exists after this line. Calling Create on an existing directory does
            // nothing.
            if (!logDirectory.Exists) logDirectory.Create();
            if (!baseDirectory.Exists) baseDirectory.Create();
        }

        public static void EnsureDirectory(string directory)
        {
            onConsole?.Invoke(aa.hm(-825084480) + directory);
            checkDirectory();
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
        }

        public static void WriteAtomic(string directory, string fileName, string contents)
        {
            onConsole?.Invoke(aa.hm(-825084445) + directory + fileName);
            // This also makes sure the base directory exists first.
            EnsureDirectory(directory);

            string tempPath = Path.Combine(directory, fileName + tempExtension);
            string finalPath = Path.Combine(directory, fileName);

            // The contents are written to fileName + ".tmp" first, so a failed write leaves the
            // previous final file untouched.
            File.WriteAllText(tempPath, contents);
            if (File.Exists(finalPath))
            {
                try
                {
                    // No backup file is kept. If the final file vanished after the Exists check,
                    // Replace throws FileNotFoundException and a plain Move is used instead.
                    File.Replace(tempPath, finalPath, null);
                }
                catch (FileNotFoundException)
                {
                    File.Move(tempPath, finalPath);
                }
            }
            else
            {
                File.Move(tempPath, finalPath);
            }
        }

        /// <summary>
        /// A missing file is ignored.
        /// </summary>
        public static void Delete(string directory, string fileName)
        {
            onConsole?.Invoke(aa.hm(-825084917) + directory + fileName);
            string path = Path.Combine(directory, fileName);
            if (File.Exists(path))
                File.Delete(path);
        }

        public static bool Exists(string directory, string fileName)
        {
            onConsole?.Invoke(aa.hm(-825084893) + directory + fileName);
            return File.Exists(Path.Combine(directory, fileName));
        }

        public static void SetFlag(string directory, string fileName, bool on)
        {
            onConsole?.Invoke(string.Format(aa.hm(-825084869), directory, fileName, on));
            if (on)
            {
                // An existing marker is left untouched, so its content keeps the time it was first
                // set.
                if (Exists(directory, fileName)) return;
                WriteAtomic(directory, fileName, string.Format(aa.hm(-825084826), DateTime.Now));
            }
            else
            {
                Delete(directory, fileName);
            }
        }

        public static string[] List(string directory, string filter = "*")
        {
            onConsole?.Invoke(aa.hm(-825084822) + directory + filter);
            // A missing directory gives an empty array.
            if (!Directory.Exists(directory))
                return new string[0];

            // Names ending in .tmp, in any case, are left out, so pending WriteAtomic files are
            // not listed. The array is then trimmed to the kept count and sorted ordinally.
            string[] files = Directory.GetFiles(directory, filter);
            int i = 0;
            string[] names = new string[files.Length];
            foreach (string f in files)
                if (!f.EndsWith(tempExtension, StringComparison.OrdinalIgnoreCase))
                    names[i++] = Path.GetFileName(f);

            Array.Resize(ref names, i);
            Array.Sort(names, StringComparer.Ordinal);
            return names;
        }
    }
}
