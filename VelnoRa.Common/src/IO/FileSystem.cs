/*
 * Wraps System.IO behind IFileSystem so callers get results instead of exceptions. Most changing
 * operations go through the private Try helper, which turns any exception into false.
 * TryReadAllText can retry a read that hits an IOException. WaitForFileUnlock polls for an
 * exclusive open until a deadline. IsDirectoryWritable tests write access by creating and then
 * deleting a probe file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace VelnoRa.Common.IO
{
    /// <summary>
    /// IFileSystem over System.IO.
    /// </summary>
    public sealed class FileSystem : IFileSystem
    {
        public string PathCombine(string path1, string path2) => Path.Combine(path1, path2);

        public string PathCombine(string path1, string path2, string path3) => Path.Combine(path1, path2, path3);

        public string PathCombine(string path1, string path2, string path3, string path4) => Path.Combine(path1, path2, path3, path4);

        public string GetDirectoryName(string path) => Path.GetDirectoryName(path);

        public string FixFileName(string fileName)
        {
            // Each character the platform rejects is replaced with '_', one Replace call per
            // invalid character. On Windows, "a:b?.txt" becomes "a_b_.txt". A null name throws,
            // because the seed is dereferenced by the first Replace.
            return Path.GetInvalidFileNameChars().Aggregate(fileName, (name, c) => name.Replace(c, '_'));
        }

        public bool TryDeleteFile(string filePath) => Try(() => File.Delete(filePath));

        public bool TryDeleteAllFiles(string folder, string filter)
        {
            // Files are deleted one at a time. The first failure ends the loop and returns false,
            // so files already deleted stay gone and the rest stay in place.
            return Try(() => Directory.GetFiles(folder, filter).ToList().ForEach(File.Delete));
        }

        public bool TryCopyFile(string sourceFileName, string destFileName, bool overwrite) => Try(() => File.Copy(sourceFileName, destFileName, overwrite));

        public bool TryMoveFile(string sourceFileName, string destFileName) => Try(() => File.Move(sourceFileName, destFileName));

        public bool TryMoveDirectory(string sourceDirectoryPath, string destDirectoryPath) => Try(() => Directory.Move(sourceDirectoryPath, destDirectoryPath));

        public string TryReadAllText(string filePath, int maxAttempts = 1)
        {
            // With maxAttempts 3, an IOException on attempts 1 and 2 waits 100 ms each time. On
            // attempt 3 the filter no longer matches, so the general catch returns null.
            for (var attempt = 1; attempt <= maxAttempts; attempt++)
            {
                try
                {
                    return File.ReadAllText(filePath);
                }
                catch (IOException) when (attempt < maxAttempts)
                {
                    // This blocks the calling thread; it does not yield.
                    Task.Delay(100).Wait();
                }
                catch (Exception)
                {
                    return null;
                }
            }
            // Reached only when maxAttempts is less than 1, because then the loop never runs.
            return null;
        }

        public bool TryWriteAllText(string filePath, string contents) => Try(() => File.WriteAllText(filePath, contents));

        public async Task<bool> WaitForFileUnlock(string filePath, int maxSeconds)
        {
            // UtcNow is used so the deadline is not moved by time-zone or daylight-saving changes.
            var deadline = DateTime.UtcNow.AddSeconds(maxSeconds);
            while (true)
            {
                try
                {
                    // The open succeeds only when no other handle conflicts with exclusive
                    // read/write access. The handle is closed again at once.
                    using (File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                        return true;
                }
                catch (IOException) when (DateTime.UtcNow < deadline)
                {
                    // A missing file raises FileNotFoundException, which is an IOException, so it
                    // is also retried until the deadline.
                    await Task.Delay(100).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // Reached by an IOException after the deadline, or at once by any other
                    // exception such as UnauthorizedAccessException.
                    return false;
                }
            }
        }

        /// <summary>
        /// FileInfo.Length throws for a file that does not exist; it does not return 0.
        /// </summary>
        public long GetFileSize(string filePath) => new FileInfo(filePath).Length;

        public bool FileExists(string filePath) => File.Exists(filePath);

        public bool DirectoryExists(string path) => Directory.Exists(path);

        public bool IsDirectoryWritable(string path)
        {
            // A random name keeps the probe from colliding with an existing file.
            var probePath = Path.Combine(path, Path.GetRandomFileName());
            // Returns true only when both the write and the delete succeed. A probe that is
            // written but cannot be deleted is left behind and reported as false.
            return Try(() => File.WriteAllText(probePath, "")) && TryDeleteFile(probePath);
        }

        public string PathAddBackslash(string path)
        {
            var separator = Path.DirectorySeparatorChar.ToString();
            // On Windows "C:\dir" becomes "C:\dir\", and a path that already ends in the separator
            // is returned unchanged.
            return path.EndsWith(separator) ? path : path + separator;
        }

        public bool TryCreateDirectory(string path, out DirectoryInfo directoryInfo)
        {
            try
            {
                directoryInfo = Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception)
            {
                directoryInfo = null;
                return false;
            }
        }

        public bool TryEnumerateFiles(string folder, string filter, out IEnumerable<FileInfo> fileInfos)
        {
            try
            {
                fileInfos = new DirectoryInfo(folder).GetFiles(filter);
                return true;
            }
            catch (Exception)
            {
                fileInfos = null;
                return false;
            }
        }

        public bool TryGetTempPath(out string tempPath)
        {
            try
            {
                tempPath = Path.GetTempPath();
                return true;
            }
            catch (Exception)
            {
                tempPath = null;
                return false;
            }
        }

        public bool TryGetDownloadsDirectory(out string downloadsDirectory)
        {
            // The out value is set even when the folder is missing; only the return value says
            // whether it exists.
            downloadsDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            return Directory.Exists(downloadsDirectory);
        }

        public string GetTempPath() => Path.GetTempPath();

        public string GetFileName(string filePath) => Path.GetFileName(filePath);

        public string GetTempFileName() => Path.GetTempFileName();

        /// <summary>
        /// Every exception type is swallowed, including argument errors for malformed paths, so
        /// callers only ever see false.
        /// </summary>
        private static bool Try(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
