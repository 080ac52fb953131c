/*
 * Provides file saving, reading, copying, moving and size checks through a static facade that
 * forwards every call to one FileStorageManager created in the static constructor. Saves are
 * deferred: Save creates the parent folder at once, then queues the bytes under their path, and a
 * single save loop writes queued entries until the queue is empty. Reads, deletes, copies and
 * moves run synchronously on the caller's thread. saveQueue and saveTaskRunning are shared between
 * callers and the save loop and are read or changed only under saveLock.
 */
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace GalvaRio.IO
{
    public static class FileManager
    {
        /// <summary>
        /// Set once in the static constructor, so every facade call shares the same save queue.
        /// </summary>
        static IFileManager manager;

        static FileManager()
        {
            manager = new FileStorageManager();
        }

        public static void Save(string content, string fullFilePath)
        {
            // Returns before the file is written; the write happens later in
            // FileStorageManager.SaveTask.
            manager.Save(content, fullFilePath);
        }

        public static void Save(byte[] content, string fullFilePath)
        {
            manager.Save(content, fullFilePath);
        }

        public static string LoadFileText(string fullFilePath)
        {
            return manager.LoadFileText(fullFilePath);
        }

        public static void DeleteFile( string fullFilePath)
        {
            manager.DeleteFile(fullFilePath);
        }

        public static void CopyFile(string oldFilePath, string newFilePath)
        {
            manager.CopyFile(oldFilePath, newFilePath);
        }

        public static void MoveFile(string sourceFileName, string destFileName)
        {
            manager.MoveFile(sourceFileName, destFileName);
        }

        public static void CopyDirectory(string sourceDirName, string destDirName, bool copySubDirs = true)
        {
            manager.CopyDirectory(sourceDirName, destDirName, copySubDirs);
        }

        /// <summary>
        /// check file is exist by input full ifile path
        /// </summary>
        /// <param name="fullFilePath"></param>
        /// <param name="checkSize"> true: check if file contains any bytes </param>
        /// <returns></returns>
        public static bool ExistFile(string fullFilePath, bool checkSize = false)
        {
            return manager.ExistFile(fullFilePath, checkSize);
        }

        public static int GetFileSize(string filePath)
        {
            return manager.GetFileSize(filePath);
        }
    }

    /// <summary>
    /// 資料存檔
    /// </summary>
    public class FileStorageManager : IFileManager
    {        
        /// <summary>
        /// Guards saveQueue and saveTaskRunning.
        /// </summary>
        private readonly object saveLock = new object();
        /// <summary>
        /// Pending writes keyed by full path. Saving the same path again before its write starts
        /// replaces the earlier bytes, so only the latest content is written.
        /// </summary>
        private Dictionary<string, byte[]> saveQueue = new Dictionary<string, byte[]>();
        /// <summary>
        /// True while a SaveTask loop is live; it keeps a second loop from starting.
        /// </summary>
        private bool saveTaskRunning = false;

        private void SaveAsync(byte[] content, string fullFilePath)
        {
            lock (saveLock)
            {
                // Assigning by key rather than calling Add lets a repeated path overwrite its
                // pending entry without throwing.
                saveQueue[fullFilePath] = content;

                // The flag is set under the same lock that SaveTask uses to clear it. A new entry
                // is therefore either picked up by the running loop or starts a fresh one, and is
                // never left unprocessed.
                if (!saveTaskRunning)
                {
                    saveTaskRunning = true;
                    // The task is not awaited. SaveTask runs on this thread up to its first
                    // unfinished await while this lock is still held; Monitor locks are reentrant,
                    // so its own lock(saveLock) on the same thread does not block.
                    SaveTask().ConfigureAwait(false);
                }
            }
        }

        private async Task SaveTask()
        {
            while (true)
            {
                KeyValuePair<string, byte[]> current;
                lock (saveLock)
                {
                    if (saveQueue.Count == 0)
                    {
                        saveTaskRunning = false;
                        break;
                    }
                    // Takes whichever entry the dictionary enumerates first, so writes to
                    // different paths are not guaranteed to happen in call order.
                    current = saveQueue.ElementAt(0);
                    // Removed before writing, so a Save to the same path during the write queues a
                    // new entry that is written afterwards.
                    saveQueue.Remove(current.Key);
                }

                try
                {
                    // FileMode.Create overwrites an existing file, and FileShare.None keeps other
                    // openers out during the write. The final true requests asynchronous I/O for
                    // WriteAsync.
                    using (FileStream targetStream = new FileStream(current.Key, FileMode.Create, FileAccess.Write,FileShare.None, 4096, true))
                    {
                        await targetStream.WriteAsync(current.Value, 0, current.Value.Length);
                        Debug.LogFormat("FileStorageManager.SaveTask() file saved successfully, path={0}", current.Key);
                    }
                }
                catch (System.Exception e)
                {
                    // A failed write is only logged. Its bytes are dropped and the loop moves on
                    // to the next entry.
                    Debug.LogErrorFormat("FileStorageManager.SaveTask() error:{0}", e.Message);
                }
            }
        }


        /// <summary>
        /// 保存字符串到文件
        /// </summary>
        /// <param name="content">字符内容</param>
        /// <param name="fullFilePath">完整路径文件名</param>
        /// 
        public void Save(string content, string fullFilePath)
        {
            FileInfo f = new FileInfo(fullFilePath);
            // Creating the folder before queuing means the deferred FileStream open does not fail
            // because a directory is missing.
            if (!f.Directory.Exists)
                f.Directory.Create();

            // The string is queued as UTF-8 bytes. Reading the path right after this call may find
            // old content or no file.
            SaveAsync(Encoding.UTF8.GetBytes(content), fullFilePath);
        }

        /// <summary>
        /// 保存字节到文件
        /// </summary>
        /// <param name="content">文件内容</param>
        /// <param name="fullFilePath">完整路径文件名</param>
        public void Save(byte[] content, string fullFilePath)
        {
            FileInfo f = new FileInfo(fullFilePath);
            if (!f.Directory.Exists)
                f.Directory.Create();
            // Same flow as the string overload, with the bytes queued as given.
            SaveAsync(content,fullFilePath);
        }

        /// <summary>
        /// 从文件加载字符串
        /// </summary>
        /// <param name="fullFilePath">完整路径文件名</param>
        /// <returns></returns>
        /// 
        public string LoadFileText(string fullFilePath)
        {
            if (File.Exists(fullFilePath))
            {
                // ReadAllText detects the encoding from a byte-order mark and otherwise reads
                // UTF-8, which matches what Save(string) writes.
                return File.ReadAllText(fullFilePath);
            }
            else
            {
                Debug.LogError("FileManager.LoadFileText() file not exist");
                // A missing file gives an empty string after logging, not an exception, so the
                // result alone does not tell a missing file from an empty one.
                return string.Empty;
            }
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="sourceFilePath">完整路径文件名</param>
        public void DeleteFile( string fullFilePath)
        {
            // A missing file is a silent no-op.
            if (File.Exists(fullFilePath))
            {
                File.Delete(fullFilePath);
            }
        }

        /// <summary>
        /// 复制文件
        /// </summary>
        /// <param name="sourceFilePath">源文件完整路径文件名</param>
        /// <param name="destFilePath">复制目标文件完整路径文件名</param>
        public void CopyFile(string oldFilePath, string newFilePath)
        {
            if (File.Exists(oldFilePath))
            {
                // File.Copy without the overwrite flag throws IOException if newFilePath already
                // exists. A missing source is skipped silently.
                File.Copy(oldFilePath, newFilePath);
            }

        }

        /// <summary>
        /// 移动文件
        /// </summary>
        /// <param name="sourceFilePath">源文件完整路径文件名</param>
        /// <param name="destFilePath">移动目标文件完整路径文件名</param>
        public void MoveFile(string sourceFileName, string destFileName)
        {
            if (File.Exists(sourceFileName))
            {
                // File.Move throws if destFileName already exists. A missing source is skipped
                // silently.
                File.Move(sourceFileName, destFileName);
            }
        }


        /// <summary>
        /// 复制文件夹文件文件
        /// </summary>
        /// <param name="sourceDirName">源文件目录名称</param>
        /// <param name="destDirName">复制目标目录名称</param>
        /// <param name="copySubDirs">是否递归复制所有子文件夹</param>
        public void CopyDirectory(string sourceDirName, string destDirName, bool copySubDirs = true)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            DirectoryInfo[] dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string tempPath = Path.Combine(destDirName, file.Name);
                // With overwrite false, a file of the same name already in the destination throws
                // and stops the copy partway through.
                file.CopyTo(tempPath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string tempPath = Path.Combine(destDirName, subdir.Name);
                    // The flag is passed down, so false copies only the top-level files.
                    CopyDirectory(subdir.FullName, tempPath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// 判断文件是否存在
        /// </summary>
        /// <param name="fullFilePath">完整路径文件名</param>
        /// <param name="checkSize">是否检测文大小在(大於0 byte)</param>
        /// <returns></returns>
        /// 
        public bool ExistFile(string fullFilePath, bool checkSize = false)
        {
            // Null, empty or whitespace-only paths count as missing and never reach File.Exists.
            if (fullFilePath == null)
                return false;

            if (string.IsNullOrEmpty(fullFilePath.Trim()))
                return false;

            if (!File.Exists(fullFilePath))
                return false;

            if (checkSize)
            {
                FileInfo f = new FileInfo(fullFilePath);
                // With checkSize, a zero-byte file is reported as absent.
                if (f.Length <= 0)
                    return false;
                else
                    return true;
            }
            else
            {
                return true;
            }
        }
        public int GetFileSize(string filePath)
        {
            FileInfo f = new FileInfo(filePath);
            // FileInfo.Length throws FileNotFoundException for a missing file, so the file must
            // exist before this call. An empty file returns 0.
            if (f.Length == 0)
            {
                return 0;
            }
            // Whole megabytes, truncated: 2.9 MB gives 2.
            int resultSizeMega = (int)(1.0f * f.Length / 1024 / 1024);
            if (resultSizeMega == 0)
            {
                // Any non-empty file under 1 MB becomes 1. For example, 512 KB gives 0.5,
                // truncated to 0, then raised to 1, so only an empty file returns 0.
                resultSizeMega = 1;
            }
            return resultSizeMega;
        }
    }
}
