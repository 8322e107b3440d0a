/*
 * Static file helpers. They list a directory's video, image, audio or JSON files by extension,
 * derive a short code from a file's name and creation time, and keep one text value in an
 * INI-style file through the Windows profile functions. They also open a folder in Explorer and
 * delete a file once it can be opened for reading. WaitFileReady and the nested watcher retry
 * every 3 seconds on a timer thread until the open succeeds or the file is gone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Timers;


namespace RangeProtocol
{
    public class FileService
    {
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        #region Const

        /// <summary>
        /// Extensions are matched after lowercasing, so entries must be lowercase and include the
        /// leading dot.
        /// </summary>
        public static string[] ImageFilter = new[] {".jpg", ".png", ".bmp", ".jpeg"};
        public static string[] VideoFilter = new[] {".avi", ".wmv", ".mpg", ".mpeg", ".ts", ".mp4", ".m4v", ".mkv", ".mov"};
        private static string[] AudioFilter = new[] { ".mp3", ".wma" };

        public static string JsonFilter = ".json";

        #endregion

        /// <summary>
        /// 查找视频
        /// </summary>
        public static IEnumerable<string> GetVideos(string path)
        {
            // A missing directory gives an empty sequence instead of an exception. The file list
            // is read at once, while filtering and sorting of the full paths run each time the
            // result is enumerated.
            if (!Directory.Exists(path)) return new string[] {};
            var files = from f in Directory.GetFiles(path) where VideoFilter.Contains(Path.GetExtension(f).ToLower()) orderby f select f;
            return files;
        }

        /// <summary>
        /// 查找图片
        /// </summary>
        public static IEnumerable<string> GetImages(string path)
        {
            if (!Directory.Exists(path)) return new string[] {};
            var files = from f in Directory.GetFiles(path) where ImageFilter.Contains(Path.GetExtension(f).ToLower()) orderby f select f;
            return files;
        }

        /// <summary>
        /// 查找音频
        /// </summary>
        public static IEnumerable<string> GetAudios(string path)
        {
            if (!Directory.Exists(path)) return new string[] { };
            var files = from f in Directory.GetFiles(path) where AudioFilter.Contains(Path.GetExtension(f).ToLower()) orderby f select f;
            return files;
        }

        /// <summary>
        /// 查找JSON文件
        /// </summary>
        public static IEnumerable<string> GetJsons(string path)
        {
            if (!Directory.Exists(path)) return new string[] {};
            var files = from f in Directory.GetFiles(path) where JsonFilter.Equals(Path.GetExtension(f).ToLower()) orderby f select f;

            return files;
        }

        /// <summary>
        /// 取得剧集后缀
        /// </summary>
        public static string GetFileTicks(string path)
        {
            // Name plus creation ticks feed UtilService.GenerateCode, so the same file gives the
            // same 26-character code, while a copy with a new creation time gets a different one.
            var f = new FileInfo(path);

            if (f.Exists)
                return UtilService.GenerateCode(string.Format("{0}+{1}", f.Name, f.CreationTime.Ticks));
            else
                throw new IOException("File not Found!");
        }

        /// <summary>
        /// 读取Json文本
        /// </summary>
        public static string ReadFile(string filePath)
        {
            if (!File.Exists(filePath))
                return string.Empty;

            var builder = new StringBuilder(8192);
            // The text is stored as the value of key JSON in section CONFIG of an INI-format file,
            // not as raw JSON. Anything beyond the 8192-character buffer is cut off.
            GetPrivateProfileString("CONFIG", "JSON", null, builder, 8192, filePath);
            return builder.ToString();
        }

        /// <summary>
        /// 写入Json文本
        /// </summary>
        public static void WriteFile(string filePath, string strText)
        {
            // The folder is created first, so the profile write has somewhere to create the file.
            var dir = Path.GetDirectoryName(filePath);

            if (dir != null && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            WritePrivateProfileString("CONFIG", "JSON", strText, filePath);
        }

        /// <summary>
        /// 开启文件夹
        /// </summary>
        public static void OpenDirectory(string path)
        {
            if (Directory.Exists(path))
                Process.Start("Explorer.exe", path);
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        public static void DeleteFile(string path)
        {
            // If the file is locked, deletion happens later on a timer thread, so the file may
            // still exist when this returns.
            if (File.Exists(path))
                WaitFileReady(path, () => File.Delete(path));
        }

        /// <summary>
        /// 文件阻塞
        /// </summary>
        public static void WaitFileReady(string path, Action action)
        {
            // Each call builds a new watcher, and every retry goes back through here and builds
            // another.
            var waitFile = new WaitFileWatcher {Path = path};
            waitFile.Watch(action);
        }

        private class WaitFileWatcher
        {
            public string Path { get; set; }

            public void Watch(Action action)
            {
                var file = new FileInfo(Path);

                // If the file has vanished by the time of a check, the action is dropped without
                // running.
                if (file.Exists)
                {
                    try
                    {
                        // A successful read open shows no other process holds the file
                        // exclusively. Because the catch also covers action.Invoke, an action that
                        // throws is retried as well.
                        var f = file.OpenRead();
                        f.Close();
                        f.Dispose();
                        action.Invoke();
                    }
                    catch
                    {
                        // One-shot 3000 ms timer. Example: a file locked for 7 s is tried at 0, 3
                        // and 6 s and succeeds at 9 s.
                        var timer = new Timer {Interval = 3000, AutoReset = false};
                        timer.Elapsed += (sender, args) => WaitFileReady(Path, action);
                        timer.Start();
                    }
                }
            }
        }
    }
}
