/*
 * Static helpers built on the Ionic zip and zlib libraries and on .NET hashing. They inflate a
 * zlib buffer back into the same array, extract a zip archive held in memory to a directory, and
 * compute an Adler-32 value or SHA-1 and MD5 hex digests of a byte array.
 */
using Ionic.Zip;
using Ionic.Zlib;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Utils
{
    public static class ZipUtils
    {
        /// <summary>
        /// Inflates the first size bytes of data in blocks of up to 4096 into a scratch buffer of
        /// maxSize bytes, then copies the result to the start of data and sets size. Example: 100
        /// compressed bytes inflating to 9000 are read as 4096, 4096, 808, then 0, giving size
        /// 9000. Output longer than maxSize, or longer than data, makes Array.Copy throw. Otherwise
        /// the method returns true.
        /// </summary>
        public static bool DecodeZlib(ref byte[] data, ref int size, int maxSize)
        {
            byte[] outputBuffer = new byte[maxSize];
            int allSize = 0;

            using (MemoryStream ms = new MemoryStream(data, 0, size))
            {
                using (ZlibStream zs = new ZlibStream(ms, CompressionMode.Decompress))
                {
                    int blockSize = 4096;
                    byte[] zsBuffer = new byte[blockSize];
                    int allBytesSize = 0;

                    do
                    {
                        allBytesSize = zs.Read(zsBuffer, 0, blockSize);
                        if (allBytesSize > 0)
                        {
                            Array.Copy(zsBuffer, 0, outputBuffer, allSize, allBytesSize);
                            allSize += allBytesSize;
                        }
                    } while (allBytesSize > 0);
                }
            }

            size = allSize;
            Array.Copy(outputBuffer, 0, data, 0, allSize);
            return true;
        }

        public static void DecodeZipToDir(ref byte[] data, int size, string directory)
        {
            // One 20 MB copy buffer is reused for every entry.
            byte[] bufferZip = new byte[20971520]; // 20 MB (20971520)

            using (MemoryStream ms = new MemoryStream(data, 0, size))
            {
                ZipInputStream zs = new ZipInputStream(ms);

                Directory.CreateDirectory(directory);

                // The trailing separator keeps the prefix check from accepting a sibling folder;
                // for example, with a target "out", "out2" does not start with "out/".
                string baseDir = Path.GetFullPath(directory);
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    baseDir += Path.DirectorySeparatorChar;

                ZipEntry entity;

                while ((entity = zs.GetNextEntry()) != null)
                {
                    // GetFullPath resolves ".." segments. An entry that would land outside the
                    // target throws and ends extraction, and files already written stay on disk.
                    string entryPath = Path.GetFullPath(Path.Combine(directory, entity.FileName));
                    if (!entryPath.StartsWith(baseDir, StringComparison.Ordinal))
                        throw new IOException("Zip entry is outside the target directory: " + entity.FileName);

                    if (entity.IsDirectory)
                    {
                        Directory.CreateDirectory(entryPath);
                        continue;
                    }

                    // Parent folders are created here because an archive can list files without
                    // separate directory entries.
                    Directory.CreateDirectory(Path.GetDirectoryName(entryPath));

                    using (FileStream fs = File.Open(entryPath,
                            FileMode.Create, FileAccess.Write))
                    {
                        int readSize;
                        // Read returns data of the current entry only, and 0 at its end.
                        while ((readSize = zs.Read(bufferZip, 0, bufferZip.Length)) > 0)
                            fs.Write(bufferZip, 0, readSize);

                        fs.Flush();
                        fs.Close();
                    }
                }
            }
        }

        public static string GetSha1Hash(byte[] buffer)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                sha1.Initialize();
                byte[] retVal = sha1.ComputeHash(buffer);

                return ByteArrayToString(retVal);
            }
        }

        public static uint GetAlder32(byte[] buffer)
        {
            uint adler = 0u;
            uint retval = Adler.Adler32(adler, buffer, 0, buffer.Length);

            return retval;
        }
		
        public static string GetMD5Hash(byte[] buffer)
        {
            using (MD5 sha1 = MD5.Create())
            {
                sha1.Initialize();
                byte[] retVal = sha1.ComputeHash(buffer);

                return ByteArrayToString(retVal);
            }
        }

        static string ByteArrayToString(byte[] ba)
        {
            // Each byte becomes two lowercase hex digits, for example 0x0A gives "0a". SHA-1
            // therefore yields 40 characters and MD5 yields 32.
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }
    }
}
