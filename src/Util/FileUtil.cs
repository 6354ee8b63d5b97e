/*
 * File-system helpers that catch their own exceptions: each delete or create method returns null
 * on success, or logs the exception through SmartDlLogger.Error and returns it, so callers check
 * the return value instead of catching.
 */
using System.IO;

namespace Fenrivia.SmartDownloader.Util
{
    internal static class FileUtil
    {
        public static System.Exception DeleteFileIfExists(string path)
        {
            try
            {
                // A missing file is not an error; the method just returns null.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                return null;
            }
            catch (System.Exception e)
            {
                SmartDlLogger.Error(nameof(DeleteFileIfExists), e);
                return e;
            }
        }

        /// <summary>
        /// With isRecursive false, a directory that is not empty makes Directory.Delete throw, and
        /// that IOException is returned.
        /// </summary>
        public static System.Exception DeleteDirectoryIfExists(string path, bool isRecursive)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, isRecursive);
                }

                return null;
            }
            catch (System.Exception e)
            {
                SmartDlLogger.Error(nameof(DeleteDirectoryIfExists), e);
                return e;
            }
        }
        
        public static System.Exception CreateDirectoryIfNotExists(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                return null;
            }
            catch (System.Exception e)
            {
                SmartDlLogger.Error(nameof(CreateDirectoryIfNotExists), e);
                return e;
            }
        }

        public static System.Exception DeleteFileIfExists(string dirAbsolutePath, string fileName)
        {
            var absolutePath = Path.Combine(dirAbsolutePath, fileName);
            return DeleteFileIfExists(absolutePath);
        }

        /// <summary>
        /// Unlike the methods above, this does not catch, so a missing file throws from the
        /// FileStream constructor; the length is the end-of-stream position cast to int.
        /// </summary>
        public static int GetFileLength(string path)
        {
            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                fileStream.Seek(0, SeekOrigin.End);
                return (int)fileStream.Position;
            }
        }
    }
}
