/*
 * Two public Unpack overloads open a ZipFile from a path or from a seekable stream and pass it to
 * the private Unpack, which does the extraction. Any exception thrown while opening or extracting
 * is caught by the public overload and becomes a false result, with the path (when given) and the
 * exception text in error. The private method first totals the uncompressed sizes of the file
 * entries, then extracts each file under outDir in a second pass and reports progress against that
 * total.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace JallaTor
{
    /// <summary>
    /// Unpacks zip archives; it runs on a worker thread, so it touches no engine object.
    /// </summary>
    public static class ZipUtil
    {
        public static bool Unpack(string path, string outDir, string password, Action<string, float> progress, out string error)
        {
            try
            {
                using (ZipFile zip = new ZipFile(path))
                    return Unpack(zip, outDir, password, progress, out error);
            }
            catch (Exception e)
            {
                error = "unpack " + path + " failed: " + e;
                return false;
            }
        }

        /// <summary>
        /// The stream must be seekable; it is closed when done.
        /// </summary>
        public static bool Unpack(Stream stream, string outDir, string password, Action<string, float> progress, out string error)
        {
            try
            {
                using (ZipFile zip = new ZipFile(stream))
                    return Unpack(zip, outDir, password, progress, out error);
            }
            catch (Exception e)
            {
                error = "unpack failed: " + e;
                return false;
            }
        }

        /// <summary>
        /// Reports after each file its name and the share of uncompressed bytes done (0..1).
        /// An entry that would land outside outDir stops the unpack with an error.
        /// </summary>
        static bool Unpack(ZipFile zip, string outDir, string password, Action<string, float> progress, out string error)
        {
            if (!string.IsNullOrEmpty(password))
                zip.Password = password;

            // The full path gets exactly one trailing separator, so the prefix test below matches
            // only paths inside outDir: with outDir "out", a target "out2/x" does not start with
            // "out/".
            string fullBase = Path.GetFullPath(outDir).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
            long total = 0;
            foreach (ZipEntry entry in zip)
            {
                if (entry.IsFile)
                    total += entry.Size;
            }

            long done = 0;
            byte[] buffer = new byte[64 * 1024];
            foreach (ZipEntry entry in zip)
            {
                // GetFullPath resolves any ".." in the entry name, so the prefix check sees the
                // real destination; a failing entry stops the unpack, and files already written
                // stay on disk.
                string target = Path.GetFullPath(Path.Combine(fullBase, entry.Name));
                if (!target.StartsWith(fullBase, StringComparison.Ordinal))
                {
                    error = "invalid entry in zip: " + entry.Name;
                    return false;
                }
                if (entry.IsDirectory)
                {
                    Directory.CreateDirectory(target);
                    continue;
                }
                // Entries that are neither files nor directories are skipped and add nothing to
                // done.
                if (!entry.IsFile)
                    continue;

                // The parent folder is created here because a file's directory entry may be absent
                // or may come after it.
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                using (Stream input = zip.GetInputStream(entry))
                using (FileStream output = File.Create(target))
                {
                    int n;
                    while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                        output.Write(buffer, 0, n);
                }

                // Example: files of 100 and 300 bytes report 0.25 and then 1.0; if every file is
                // empty, total stays 0 and each report is 1.
                done += entry.Size;
                if (progress != null)
                    progress(entry.Name, total > 0 ? (float)done / total : 1f);
            }
            error = string.Empty;
            return true;
        }
    }
}
