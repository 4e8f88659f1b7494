/*
 * Implements the storage backend on the per-application isolated store, reached through one lazily
 * created instance. Each call opens the user store, does its operation and disposes the store
 * handle before returning; returned streams stay open and belong to the caller. Listing and
 * deletion build on DirectoryExists, GetFileNames and GetDirectoryNames. The two space methods
 * grow the quota in 25 MB blocks with a 10% margin, and show any exception in a message box.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Collections.Generic;

namespace ArtHistoryFlashcards
{
    public class StorageSystemIsolated : StorageSystem
    {
        #region Singleton API

        static StorageSystemIsolated m_Instance;
        /// <summary>
        /// Creates the instance on first access; the private constructor leaves this property as
        /// the only way to obtain one.
        /// </summary>
        public static StorageSystemIsolated Instance
        {
            get 
            {
                if (m_Instance == null)
                    m_Instance = new StorageSystemIsolated();
                return m_Instance; 
            }
        }

        StorageSystemIsolated() { }

        #endregion
        #region File Routines
       
        /// <summary>
        /// OpenOrCreate means a missing path yields a new empty file opened read-only rather than
        /// an exception. The caller owns and must dispose the returned stream.
        /// </summary>
        public override FileStream OpenFileForReading(string path)
        {

            FileStream stream = null;
            do
            {
                using (IsolatedStorageFile FileSpace = IsolatedStorageFile.GetUserStoreForApplication())
                    stream = FileSpace.OpenFile(path, FileMode.OpenOrCreate, FileAccess.Read);
            }
            while (false);
            return stream;
        }

        /// <summary>
        /// FileMode.Create truncates an existing file to zero length, so each write replaces prior
        /// content rather than appending.
        /// </summary>
        public override FileStream OpenFileForWriting(string path)
        {
            FileStream stream = null;
            do
            {
                using (IsolatedStorageFile FileSpace = IsolatedStorageFile.GetUserStoreForApplication())
                    stream = FileSpace.OpenFile(path, FileMode.Create, FileAccess.Write);
            }
            while (false);
            return stream;
        }

        public override void DeleteFile(string path)
        {
            do
            {
                using (IsolatedStorageFile FileSpace = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (FileSpace.FileExists(path))
                        FileSpace.DeleteFile(path);
                }
            }
            while (false);
        }

        public override bool FileExists(string path)
        {
            bool result = false;
            do
            {
                using (IsolatedStorageFile FileSpace = IsolatedStorageFile.GetUserStoreForApplication())
                    result = FileSpace.FileExists(path);
            }
            while (false);
            return result;
        }
        /// <summary>
        /// Returns 0 both for a missing file and for an empty one, since the length is read only
        /// after an existence check.
        /// </summary>
        public override long GetFileSize(string path)
        {
            long result = 0;
            do
            {
                using (IsolatedStorageFile FileSpace = IsolatedStorageFile.GetUserStoreForApplication())
                    if (FileSpace.FileExists(path))
                        using (IsolatedStorageFileStream fileStream = FileSpace.OpenFile(path, FileMode.Open))
                            result = fileStream.Length;
            }
            while (false);
            return result;
        }

        #endregion

        #region Directory Routines

        public override void CreateDirectory(string path)
        {
            do
            {
                using (IsolatedStorageFile FileSpace = IsolatedStorageFile.GetUserStoreForApplication())
                    if (!FileSpace.DirectoryExists(path))
                        FileSpace.CreateDirectory(path);
            }
            while (false);
        }


        /// <summary>
        /// Deletes depth-first: subdirectories recursively, then files, then the now-empty
        /// directory itself, because the isolated store will not remove a directory that still has
        /// contents. A missing path is ignored.
        /// </summary>
        public override void DeleteDirectory(string path)
        {

            do
            {
                using (IsolatedStorageFile FileSpace = IsolatedStorageFile.GetUserStoreForApplication())
                    if (FileSpace.DirectoryExists(path))
                    {
                        foreach (string dir in GetDirectoryNames(path))
                            DeleteDirectory(System.IO.Path.Combine(path, dir));
                        foreach (string file in GetFileNames(path))
                            FileSpace.DeleteFile(System.IO.Path.Combine(path, file));
                        FileSpace.DeleteDirectory(path);
                    }
            }
            while (false);
        }

        public override bool DirectoryExists(string path)
        {
            bool result = false;
            do
            {
                using (IsolatedStorageFile FileSpace = IsolatedStorageFile.GetUserStoreForApplication())
                    result = FileSpace.DirectoryExists(path);
            }
            while (false);
            return result;
        }


        /// <summary>
        /// Returns an empty list when the directory is missing instead of throwing. Otherwise the
        /// "*" pattern under path lists every file. The store returns bare names, which is why
        /// DeleteDirectory joins them back onto path.
        /// </summary>
        public override IEnumerable<string> GetFileNames(string path)
        {
            List<string> result = new List<string>();
            do
            {
                if (DirectoryExists(path))
                    using (IsolatedStorageFile FileSpace = IsolatedStorageFile.GetUserStoreForApplication())
                        foreach (string file in FileSpace.GetFileNames(System.IO.Path.Combine(path, "*")))
                            result.Add(file);
            }
            while (false);
            return result;
        }

        /// <summary>
        /// Same pattern as GetFileNames, applied to subdirectory names.
        /// </summary>
        public override IEnumerable<string> GetDirectoryNames(string path)
        {
            List<string> result = new List<string>();
            do
            {
                if (DirectoryExists(path))
                    using (IsolatedStorageFile FileSpace = IsolatedStorageFile.GetUserStoreForApplication())
                        foreach (string file in FileSpace.GetDirectoryNames(System.IO.Path.Combine(path, "*")))
                            result.Add(file);
            }
            while (false);
            return result;
        }

        #endregion

        #region Space

        /// <summary>
        /// Returns true at once if the free space already covers amount plus 10%. Otherwise it asks
        /// for a larger quota and returns what IncreaseQuotaTo reports, which is false when the
        /// increase is not granted.
        /// </summary>
        public override bool RequestFreeSpace(long amount)
        {
            bool result = false;

            try
            {
                const long blockSize = 25 * 1024 * 1024;
                using (IsolatedStorageFile FileSpace = IsolatedStorageFile.GetUserStoreForApplication())

                {
                    long bufferedAmount = amount * 110 / 100;

                    do
                    {
                        if (FileSpace.AvailableFreeSpace >= bufferedAmount)
                        {
                            result = true;
                            break;
                        }
                        const long roundingSize = blockSize;

                        long newQuota = FileSpace.UsedSize + bufferedAmount;
                        // Rounds up to the next whole 25 MB block and always adds one block. For
                        // example, with 20 MB used and amount 10 MB, the buffered 11 MB gives 31
                        // MB; 31 / 25 = 1, so the request is 2 × 25 = 50 MB. An exact multiple
                        // such as 50 MB still becomes 75 MB.
                        newQuota = (newQuota / roundingSize + 1) * roundingSize;
                        result = FileSpace.IncreaseQuotaTo(newQuota);
                    }
                    while (false);
                }
            }
            catch (Exception error)
            {
                // Any exception thrown while opening the store or raising the quota is shown to
                // the user, and the method returns false.
                MessageBox.Show(error.Message);
            }
            return result;
        }

        /// <summary>
        /// Works on the total quota rather than free space. Nothing is requested when the quota
        /// already covers amount plus 10%, and the new quota ignores space already used.
        /// </summary>
        public override bool RequestTotalSpace(long amount)
        {
            bool result = false;
            try
            {
                const long blockSize = 25 * 1024 * 1024;
                using (IsolatedStorageFile FileSpace = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    long bufferedAmount = amount * 110 / 100;

                    do
                    {
                        long quotaWeNeed;
                        if (FileSpace.Quota >= bufferedAmount)
                        {
                            result = true;
                            break;
                        }
                        const long roundingSize = blockSize;
                        quotaWeNeed = bufferedAmount;
                        // Same rounding as RequestFreeSpace: amount 30 MB buffers to 33 MB, which
                        // becomes (1 + 1) × 25 = 50 MB.
                        quotaWeNeed = (quotaWeNeed / roundingSize + 1) * roundingSize;
                        result = FileSpace.IncreaseQuotaTo(quotaWeNeed);
                    }
                    while (false);
                }
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }
            return result;
        }

        #endregion
    }
}
