using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;

namespace ArtHistoryFlashcards
{
    /// <summary>
    /// A storage systerm implementation that stores files to the local storage.
    /// </summary>
    public class StorageSystemLocal : StorageSystem
    {
        /// <summary>
        /// Private: the only instance comes from Instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private StorageSystemLocal()
        {
        }

        private static StorageSystem _instance = null;
        
        /// <summary>
        /// Singleton instance. Gets a storage system object that represents the storage systerm.
        /// </summary>
        public static StorageSystem Instance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (_instance == null)
                {
                    _instance = new StorageSystemLocal();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Gets a stream for reading from the passed file.
        /// </summary>
        /// <param name="path">A string, representing the file for opening.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FileStream OpenFileForReading(string path)
        {
            // FileMode.Open throws if the file is missing.
            return new FileStream(this._getFullFilePath(path), FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// Gets a stream for writing in the passed file.
        /// </summary>
        /// <param name="path">A string, representing the file to be opened.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FileStream OpenFileForWriting(string path)
        {
            // FileMode.Create truncates an existing file. The folder must already exist, otherwise
            // a DirectoryNotFoundException is thrown.
            return new FileStream(this._getFullFilePath(path), FileMode.Create, FileAccess.Write);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string _getFullFilePath(string path)
        {
            #region

            // "images\a.png" maps to Documents\ArtHistoryFlashcards\images\a.png, and an empty
            // path maps to the folder itself.
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            folderPath = System.IO.Path.Combine(folderPath, "ArtHistoryFlashcards");
            folderPath = System.IO.Path.Combine(folderPath, path);
            return folderPath;

            #endregion
        }

        /// <summary>
        /// Deletes a file from the storage systerm.
        /// </summary>
        /// <param name="path">A string, that specifies the file path.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void DeleteFile(string path)
        {
            // Deleting a missing file does nothing.
            if (this.FileExists(path))
            {
                File.Delete(this._getFullFilePath(path));
            }
        }

        /// <summary>
        /// Checks whether a file exists. 
        /// </summary>
        /// <param name="path">A string, that specifies the file path to check.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool FileExists(string path)
        {
            #region

            return File.Exists(this._getFullFilePath(path));

            #endregion
        }

        /// <summary>
        /// Gets the size of the passed file path if it exists. 
        /// </summary>
        /// <param name="path">A string, that specifies the file path to check. </param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override long GetFileSize(string path)
        {
            // A missing file reports 0, the same as an empty file.
            long size = 0;

            if (this.FileExists(path))
            {
                FileInfo fileInfo = new FileInfo(this._getFullFilePath(path));
                size = fileInfo.Length;
            }

            return size;
        }

        /// <summary>
        /// Created a directory.
        /// </summary>
        /// <param name="path">A string, that specifies the directory to create.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void CreateDirectory(string path)
        {
            if (!this.DirectoryExists(path))
            {
                // Also creates any missing parent folders.
                Directory.CreateDirectory(this._getFullFilePath(path));
            }
        }

        /// <summary>
        /// Deletes a directory.
        /// </summary>
        /// <param name="path">A string, that specifies the directory to delete.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void DeleteDirectory(string path)
        {
            if (this.DirectoryExists(path))
            {
                // Recursive: files and subfolders are deleted with the folder.
                Directory.Delete(this._getFullFilePath(path), true);
            }
        }

        /// <summary>
        /// Checks whether a directory exists.
        /// </summary>
        /// <param name="path">A string that specifies the directory to be checked.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool DirectoryExists(string path)
        {
            #region

            return Directory.Exists(this._getFullFilePath(path));

            #endregion
        }

        /// <summary>
        /// Gets a list with all the file names in a directory. 
        /// </summary>
        /// <param name="path">A string that specifies the directory to get the file names from. </param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IEnumerable<string> GetFileNames(string path)
        {
            List<string> list = new List<string>();

            if (this.DirectoryExists(path))
            {
                foreach (string item in Directory.EnumerateFiles(this._getFullFilePath(path)))
                {
                    // Returns names only, not full paths. A missing directory gives an empty list.
                    list.Add(Path.GetFileName(item));
                }
            }

            return list;
        }

        /// <summary>
        /// Gets a list with all the directory names in a directory. 
        /// </summary>
        /// <param name="path">A string that specifies the directory to get the directory names from. </param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IEnumerable<string> GetDirectoryNames(string path)
        {
            List<string> list = new List<string>();

            if (this.DirectoryExists(path))
            {
                foreach (string item in Directory.EnumerateDirectories(this._getFullFilePath(path)))
                {
                    list.Add(Path.GetFileName(item));
                }
            }

            return list;
        }

        /// <summary>
        /// Requests free space for writing to the storage systerm. The local storage does not have limitations.
        /// </summary>
        /// <param name="amount">A long, that represents the amount of space to be requested .</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool RequestFreeSpace(long amount)
        {
            // Always grants the request, since local storage has no quota.
            return true;
        }

        /// <summary>
        /// Requests total space for writing to the storage system. The local storage does not have limitations. 
        /// </summary>
        /// <param name="amount">A long, that represents the amount of space to be requested.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool RequestTotalSpace(long amount)
        {
            return true;
        }
    }
}
