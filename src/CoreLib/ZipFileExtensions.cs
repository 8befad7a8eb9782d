/*
 * Extension methods for SharpZipLib archives that read entries as bytes or UTF-8 text, write bytes
 * or strings as new entries, and list file entries. Reading by name searches the file entries
 * without regard to case, then fills a buffer sized from the entry's recorded size. Writing wraps
 * the content in a memory stream and passes it to the archive through a small IStaticDataSource
 * adapter. Each write commits its own update.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CoreLib
{
    public static class ZipFileExtensions
    {

        /// <summary>
        /// Adapter that hands ZipFile.Add the stream to read from. Write disposes that stream only
        /// after CommitUpdate, so it is still open when the commit reads it.
        /// </summary>
        private class StaticStreamSource : IStaticDataSource
        {
            private Stream stream;
            
            public StaticStreamSource()
            {
            }

            public Stream Stream
            {
                get
                {
                    return stream;
                }
                set
                {
                    stream = value;
                }
            }

            public Stream GetSource()
            {
                return Stream;
            }
        }


        public static byte[] ReadBytes(this ZipFile zipFile, ZipEntry entry)
        {
            // The buffer length comes from the entry's recorded size, so an entry of 1024 bytes
            // gets exactly 1024 bytes, and the loop below stops once they are filled.
            byte[] buffer = new byte[entry.Size];
            using (Stream stream = zipFile.GetInputStream(entry))
            {
                // A single Read call can return fewer bytes than asked for, so reading repeats
                // until the buffer is full or the stream ends.
                int offset = 0;
                int num;
                while (offset < buffer.Length && (num = stream.Read(buffer, offset, buffer.Length - offset)) > 0)
                {
                    offset += num;
                }
            }
            return buffer;
        }

        public static byte[] ReadBytes(this ZipFile zipFile, string fileName)
        {

            // Directory entries are skipped, and the first match wins when names differ only by
            // case.
            ZipEntry zipEntry = (from ZipEntry ent in zipFile
                                 where ent.IsFile && string.Equals(ent.Name, fileName, StringComparison.InvariantCultureIgnoreCase)
                                 select ent).FirstOrDefault();
            if (zipEntry == null)
            {
                throw new ArgumentException(string.Concat("File not contained in package", fileName));
            }
            return zipFile.ReadBytes(zipEntry);
        }

        public static string ReadString(this ZipFile zipFile, string fileName)
        {

            return Encoding.UTF8.GetString(zipFile.ReadBytes(fileName));
        }

        public static void Write(this ZipFile zipFile, string fileName, string content)
        {

            zipFile.Write(fileName, Encoding.UTF8.GetBytes(content));
        }

        public static void Write(this ZipFile zipFile, string fileName, byte[] content)
        {
            MemoryStream memoryStream = new MemoryStream(content);
            using (memoryStream)
            {
                // Each call opens and commits its own update, so adding several files commits the
                // archive several times.
                zipFile.BeginUpdate();
                zipFile.Add(new ZipFileExtensions.StaticStreamSource
                {
                    Stream = memoryStream
                }, fileName);
                zipFile.CommitUpdate();
            }
        }

        public static IEnumerable<ZipEntry> GetFiles(this ZipFile zipFile)
        {
            return from ZipEntry ent in zipFile
                   where ent.IsFile
                   select ent;
        }
    }
}
