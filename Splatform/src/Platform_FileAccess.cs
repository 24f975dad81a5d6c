/*
 * Declares file-access flags, the unmount mode, cloud grouping rules, and the IFileAccess
 * interface. Its methods report success through a bool return value and deliver their data through
 * out parameters.
 */
using System;

namespace Splatform
{
    /// <summary>
    /// ReadWrite equals 3, the bitwise or of Read and Write.
    /// </summary>
    [Flags]
    public enum SaveDataAccess
    {
        None = 0,
        Read = 1,
        Write = 2,
        ReadWrite = Read | Write,
    }

    /// <summary>
    /// Explicit uint values, Rollback 0 and Commit 1.
    /// </summary>
    public enum UnmountMode: uint
    {
        Rollback = 0,
        Commit = 1
    }

    public enum CloudStorageFileGrouping
    {
        Individual, // Don't group with any other files.
        SameFileEnding, // Group files that share the same ending (eg. star_0.sav, default.sav).
        SameFolder, // Group files that don't contain subfolders (eg. default.sav, not folder/round.sav);
    }

    public interface IFileAccess
    {
        /// <summary>
        /// The return value reports whether the check succeeded; result reports whether the file
        /// exists.
        /// </summary>
        bool FileExists(string filePath, out bool result, out bool isFileCorrupt);
        bool FileExists(string filePath, out bool result);
        bool DeleteFile(string filePath);
        bool MoveFile(string filePath, string newFilePath, CloudStorageFileGrouping newFileGrouping);
        bool CopyFile(string sourceFilePath, string destinationFilePath, CloudStorageFileGrouping destinationFileGrouping);

        bool ReadFile(string filePath, out byte[] data);

        bool WriteFile(string filePath, byte[] data, CloudStorageFileGrouping grouping, bool allowOverwrite = false);

        bool GetFileSize(string filePath, out ulong fileSize);
        bool GetTotalStorageUsage(out ulong usage);
        bool GetTotalStorageCapacity(out ulong capacity);
        /// <summary>
        /// The only size query that uses a signed long.
        /// </summary>
        bool GetRemainingStorageCapacity(out long quota);
        bool GetLastModifiedTimeStamp(string filePath, out System.DateTime timeStamp);

        bool GetAllFilePaths(out string[] allFilePaths);
        bool GetCorruptFiles(out string[] corruptFiles);

        string ListAllStorage();
    }
}
