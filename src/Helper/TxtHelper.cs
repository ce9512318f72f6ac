using System;
using System.IO;

namespace CyleRa.Helper
{
    public static class TxtHelper
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// 追加一行文本，目录不存在时自动创建
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <param name="text">写入内容</param>
        public static void WriteTxt(string path, string text)
        {
            // Backslashes become the platform's separator, so on Windows nothing changes and
            // elsewhere a path such as D:\APILog\... lands under the working directory.
            path = path.Replace('\\', Path.DirectorySeparatorChar);
            lock (_lock)
            {
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                File.AppendAllText(path, text + Environment.NewLine);
            }
        }
    }
}
