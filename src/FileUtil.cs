/*
 * Small file-system helpers: locating a temp folder, handing out temp files that a later
 * DeleteTempFiles call removes, and rewriting a file only when its bytes would change. TempFiles
 * is the shared record linking GetTempFile to DeleteTempFiles. Overwrite relies on Compare, which
 * reads the existing file through GetBytes.
 */
namespace Zalvalin.Basics
{
    #region using directives

    using System;
    using System.Collections.ObjectModel;
    using System.IO;

    #endregion

    /// <summary>
    /// Stellt grundlegende Dateisystem-Operationen bereit
    /// </summary>
    public static class FileUtil
    {
        #region Fields

        /// <summary>
        /// Grows with each successful GetTempFile call; DeleteTempFiles does not remove entries,
        /// and its File.Exists check skips files already gone.
        /// </summary>
        internal static Collection<string> TempFiles = new Collection<string>();

        #endregion

        #region Methods

        public static string GetTempDirectory(bool inLocalFolder)
        {
            if (inLocalFolder)
            {
                // For a base of C:\App\Bin\ trimming leaves C:\App\Bin, whose last folder matches
                // Bin, so C:\App\Temp is returned if it exists; otherwise the system temp path is
                // used.
                string basis = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                if (Zeichen.Eq(Path.GetFileName(basis), "Bin"))
                    basis = Path.GetDirectoryName(basis);
                string temp = Path.Combine(basis, "Temp");
                if (Directory.Exists(temp))
                    return temp;
            }
            return Path.GetTempPath();
        }
        
        /// <summary>
        /// Stellt eine Datei im Temp-Verzeichnis bereit
        /// </summary>
        public static string GetTempFile(string prefix)
        {
            try
            {
                // GetTempFileName creates an empty file with a unique name; any failure yields an
                // empty string instead of an exception.
                string result = Path.GetTempFileName();
                TempFiles.Add(result);
                return result;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Entfernt nicht mehr gebrauchte tempoäre Dateien
        /// </summary>
        public static void DeleteTempFiles()
        {
            try
            {
                // The first failing delete stops the loop; the remaining files stay and the error
                // is wrapped.
                foreach (string name in TempFiles)
                {
                    if (File.Exists(name))
                    {
                        File.Delete(name);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(
                    "delete temporary files", e);
            }
        }

        public static string BuildFullPath(
            string dd, string file)
        {
            return Path.GetFullPath(
                Path.Combine(dd, file));
        }

        public static bool Compare(string filename, byte[] content, int length)
        {
            if (File.Exists(filename))
            {
                bool dirty = false;
                using (FileStream s = new FileStream(
                    filename, FileMode.Open, FileAccess.Read))
                {
                    byte[] fileContent = GetBytes(s);
                    // Dirty means the file differs in length or in any of the first length bytes;
                    // a missing file also returns true, while e.g. a 3-byte file equal to content
                    // with length 3 returns false.
                    dirty = fileContent.Length != length;
                    for (int i = 0; !dirty && i < length; i++)
                    {
                        dirty = content[i] != fileContent[i];
                    }
                }

                if (!dirty) return false;
            }
            return true;
        }

        public static bool Overwrite(string filename, byte[] content, int length)
        {
            // Writes only when Compare reports a difference; FileMode.Create truncates any longer
            // old file.
            if (!Compare(filename, content, length)) return false;
            using (FileStream s = new FileStream(
                filename, FileMode.Create))
            {
                s.Write(content, 0, length);
            }
            return true;
        }

        internal static byte[] GetBytes(Stream strm)
        {
            byte[] s = null;
            int total = 0;
            byte[] buffer = new byte[102400];
            // Reading always restarts at position 0, so the stream must be seekable; each chunk of
            // up to 102400 bytes grows the result, e.g. 250000 bytes give sizes 102400, 204800,
            // then 250000.
            strm.Seek(0, SeekOrigin.Begin);
            for (int read; (read = strm.Read(buffer, 0, buffer.Length)) > 0; total += read)
            {
                Array.Resize<byte>(ref s, total + read);
                for (int i = 0; i < read; i++)
                {
                    s[total + i] = buffer[i];
                }
            }
            // An empty stream gives a zero-length array, not null.
            if (s == null) Array.Resize<byte>(ref s, 0);
            return s;
        }

        #endregion
    }
}
