/*
 * Defines the file, directory and quota operations that each storage backend must supply, and
 * builds shared helpers on top of them. DumpDirectory walks a tree through GetFileNames and
 * GetDirectoryNames. CopyFrom moves one file between two backends: it opens a read stream on the
 * source and a write stream on this store, then hands both to CopyStreams.
 */
using System.Windows;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage; 

namespace ArtHistoryFlashcards
{
    /// <summary>
    /// Provides routines for file manipulation. Ensures compatibility over multiple
    /// different platforms.
    /// </summary>

    public abstract class StorageSystem
    {
        #region File Routines

        public abstract FileStream OpenFileForReading(string path);
        public abstract FileStream OpenFileForWriting(string path);
        public abstract void DeleteFile(string path);
        public abstract bool FileExists(string path);
        public abstract long GetFileSize(string path);

        #endregion

        #region Directory Routines

        public abstract void CreateDirectory(string path);
        public abstract void DeleteDirectory(string path);
        public abstract bool DirectoryExists(string path);


        public abstract IEnumerable<string> GetFileNames(string path);
        public abstract IEnumerable<string> GetDirectoryNames(string path);

        /// <summary>
        /// Writes file names to the debug output, then recurses into each subdirectory. The empty
        /// default path starts at the store root. Directory names are joined onto the current path
        /// because the recursion expects them relative to path.
        /// </summary>
        public void DumpDirectory(string path = "")
        {
            foreach (string file in GetFileNames(path))
            {
                System.Diagnostics.Debug.WriteLine(file);
            }

            foreach (string dir in GetDirectoryNames(path))
            {
                DumpDirectory(System.IO.Path.Combine(path, dir));
            }
        }

        #endregion

        #region Load & Save

        /// <summary>
        /// Does nothing when the source file is missing, so dstPath is left untouched. Otherwise
        /// the destination is opened through this store's override, which decides whether existing
        /// content is replaced.
        /// </summary>
        public void CopyFrom(StorageSystem source, string srcPath, string dstPath)
        {
            if (source.FileExists(srcPath))
            {
                using (FileStream s = source.OpenFileForReading(srcPath))
                using (FileStream d = OpenFileForWriting(dstPath))
                    CopyStreams(s, d);
            }
        }

        public static void CopyStreams(Stream inputStream, Stream outputStream)
        {
            do
            {
                // Rewinds the input so the whole stream is copied in one ReadBytes call. Disposing
                // the reader and writer also closes both underlying streams.
                inputStream.Seek(0, SeekOrigin.Begin);
                using (BinaryReader reader = new BinaryReader(inputStream))
                using (BinaryWriter writer = new BinaryWriter(outputStream))
                    writer.Write(reader.ReadBytes((int)reader.BaseStream.Length));
            }
            while (false);
        }

        #endregion

        #region Space

        public abstract bool RequestFreeSpace(long amount);
        public abstract bool RequestTotalSpace(long amount);

        #endregion


    }
}
