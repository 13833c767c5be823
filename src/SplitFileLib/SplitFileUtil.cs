/*
 * Splits a file into numbered ".partN.package" chunks in an output directory and records an MD5
 * hex digest for each chunk, keyed by chunk name. It can also check a directory of chunks against
 * those records and join the chunks back into one file. SplitFile builds the dictionary that
 * CheckMD5 later reads. MergeFile and CheckMD5 both take the base name from the first file the
 * directory lists, then walk indexes upward from 1 until a part is missing.
 */
namespace SplitFileLib
{

    using System.IO;
    using System.Security.Cryptography;
    using System.Collections.Generic;
    using System;

    public class SplitFileUtil
    {
        /// <summary>
        /// Returns null when the source file is missing, the output directory is missing, chunkSize
        /// is not positive, or the file is shorter than chunkSize. A file exactly chunkSize long
        /// yields one part.
        /// </summary>
        public static Dictionary<string, ChunkInfo> SplitFile(string path, string fileName, string outPath, int chunkSize)
        {
            // 先判断文件是否存在
            if (!File.Exists(path + "/" + fileName))
                return null;
            // 判断输出目录是否存在
            if (!Directory.Exists(outPath))
                return null;
            // chunkSize 必须大于 0
            if (chunkSize <= 0)
                return null;
            // 打开文件
            using (FileStream fs = new FileStream(path + "/" + fileName, FileMode.Open))
            {
                // 判断文件本身是否大于 chunkSize

                if (fs.Length < chunkSize)
                    return null;

                Dictionary<string, ChunkInfo> fileDic = new Dictionary<string, ChunkInfo>();

                long fileSize = fs.Length;
                int index = 1;
                // 开始分配文件
                byte[] bytes = new byte[chunkSize];
                // fileSize drops by chunkSize on each pass. A 10-byte file with chunkSize 4 writes
                // parts of 4, 4 and 2 bytes as part1 to part3, while fileSize goes 10, 6, 2, -2.
                while (fileSize > 0)
                {
                    int readSize = 0;
                    if (fileSize > chunkSize)
                    {
                        readSize = fs.Read(bytes, 0, chunkSize);
                    }
                    else
                    {
                        readSize = fs.Read(bytes, 0, (int)fileSize);
                    }
                    // 分文件
                    using (FileStream partFile = File.Create(outPath + "/" + fileName + ".part" + index + ".package"))
                    {
                        // 记录文件名,存储byte[]

                        ChunkInfo info = new ChunkInfo();
                        info.fileName = fileName + ".part" + index + ".package";
                        // Hash only the bytes read on this pass, because the shared buffer still
                        // holds leftover bytes from the previous chunk when the last chunk is
                        // short.
                        byte[] hashBytes = new byte[readSize];
                        Array.Copy(bytes, hashBytes, readSize);
                        info.MD5 = GetFileHash(hashBytes);

                        // Each part name carries its own index, so Add never meets a duplicate key
                        // here.
                        fileDic.Add(info.fileName, info);
                        partFile.Write(bytes, 0, readSize);

                        partFile.Flush();
                        partFile.Close();
                    }

                    fileSize -= chunkSize;

                    index++;
                }

                return fileDic;
            }
        }

        /// <summary>
        /// Writes the merged file under outPath and returns its base name, or null when either
        /// directory is missing or the listing is empty.
        /// </summary>
        public static string MergeFile(string path, string outPath)
        {
            if (!Directory.Exists(path))
                return null;
            if (!Directory.Exists(outPath))
                return null;

            DirectoryInfo info = new DirectoryInfo(path);
            FileInfo[] files = info.GetFiles();
            if (files.Length == 0)
                return null;

            // The base name is everything before the first ".part" in the first listed file, so
            // the directory is expected to hold the parts of one file only.
            string fileName = files[0].Name;
            int point = fileName.IndexOf(".part");
            fileName = fileName.Substring(0, point);

            int index = 1;
            byte[] bytes = new byte[1048576];
            using (FileStream mergedFile = File.Create(outPath + "/" + fileName))
            {
                // Parts are appended in index order, stopping at the first gap; any parts after
                // that gap are ignored.
                while (true)
                {
                    string filePath = path + "/" + fileName + ".part" + index + ".package";
                    // 判断文件是否存在
                    if (!File.Exists(filePath))
                        break;
                    using (FileStream fs = new FileStream(filePath, FileMode.Open))
                    {
                        int readSize = 0;
                        while (true)
                        {
                            // Copies each part in 1 MiB blocks until Read reports the end of the
                            // stream.
                            readSize = fs.Read(bytes, 0, 1048576);
                            if (readSize <= 0)
                                break;

                            mergedFile.Write(bytes, 0, readSize);
                        }

                        fs.Close();
                    }
                    index++;
                }

                mergedFile.Flush();
                mergedFile.Close();
            }
            return fileName;
        }

        /// <summary>
        /// Returns false if any part's digest differs from its record, and true only when every
        /// record was matched.
        /// </summary>
        public static bool CheckMD5(string path, Dictionary<string, ChunkInfo> cInfoDic)
        {
            if (!Directory.Exists(path))
                return false;

            DirectoryInfo info = new DirectoryInfo(path);
            FileInfo[] files = info.GetFiles();
            if (files.Length == 0)
                return false;

            string fileName = files[0].Name;
            int point = fileName.IndexOf(".part");
            fileName = fileName.Substring(0, point);
            int index = 1;
            while (true)
            {
                string filePath = path + "/" + fileName + ".part" + index + ".package";
                if (!File.Exists(filePath))
                    break;
                string md5;
                using (FileStream fs = new FileStream(filePath, FileMode.Open))
                {
                    md5 = GetFileHash(fs);
                }
                // The dictionary indexer throws if a part on disk has no entry in the dictionary.
                if (cInfoDic[fileName + ".part" + index + ".package"].MD5 != md5)
                    return false;

                index++;
            }

            // Every recorded part must be on disk: a missing one would merge into a truncated file.
            return index - 1 == cInfoDic.Count;
        }

        public class ChunkInfo
        {
            public string fileName;
            public string MD5;
        }

        /// <summary>
        /// Reads the whole stream into memory with a single Read call before hashing.
        /// </summary>
        public static string GetFileHash(FileStream fs)
        {
            byte[] bytes = new byte[fs.Length];
            fs.Read(bytes, 0, (int)fs.Length);
            return GetFileHash(bytes);
        }

        public static string GetFileHash(byte[] bytes)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] result = md5.ComputeHash(bytes);
                return ConvertByteArrayToString(result);
            }
        }

        /// <summary>
        /// Each byte becomes two lowercase hex digits, so a 16-byte MD5 digest becomes a
        /// 32-character string.
        /// </summary>
        public static string ConvertByteArrayToString(byte[] bytes)
        {
            var result = new System.Text.StringBuilder();
            foreach (byte b in bytes)
            {
                result.Append(b.ToString("x2"));
            }
            return result.ToString();
        }

    }

}
