/*
 * Abstraction over path, file and directory operations, giving callers one interface for working
 * with the disk. Every member named Try except TryReadAllText reports success through a bool
 * result, and out parameters carry the created directory, the enumerated files or the located
 * path. TryReadAllText instead returns the text and takes a maximum attempt count that defaults to
 * 1. WaitForFileUnlock is the only asynchronous member, and its wait is bounded in seconds.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace VelnoRa.Common.IO
{
    public interface IFileSystem
    {
        string PathCombine(string path1, string path2);

        string PathCombine(string path1, string path2, string path3);

        string PathCombine(string path1, string path2, string path3, string path4);

        string GetDirectoryName(string path);

        string FixFileName(string fileName);

        bool TryDeleteFile(string filePath);

        bool TryDeleteAllFiles(string folder, string filter);

        bool TryCopyFile(string sourceFileName, string destFileName, bool overwrite);

        bool TryMoveFile(string sourceFileName, string destFileName);

        bool TryMoveDirectory(string sourceDirectoryPath, string destDirectoryPath);

        string TryReadAllText(string filePath, int maxAttempts = 1);

        bool TryWriteAllText(string filePath, string contents);

        Task<bool> WaitForFileUnlock(string filePath, int maxSeconds);

        long GetFileSize(string filePath);

        bool FileExists(string filePath);

        bool DirectoryExists(string path);

        bool IsDirectoryWritable(string path);

        string PathAddBackslash(string path);

        bool TryCreateDirectory(string path, out DirectoryInfo directoryInfo);

        bool TryEnumerateFiles(string folder, string filter, out IEnumerable<FileInfo> fileInfos);

        bool TryGetTempPath(out string tempPath);

        bool TryGetDownloadsDirectory(out string downloadsDirectory);

        string GetTempPath();

        string GetFileName(string filePath);

        string GetTempFileName();
    }
}
