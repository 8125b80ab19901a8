/*
 * Computes a file's MD5 as uppercase hex with no separators, and returns null instead of throwing
 * when the file cannot be opened or read.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace MyTools.Utilitys
{
    /// <summary>
    /// 哈希值帮助类
    /// </summary>
    static class HashCodeHelper
    {
        /// <summary>
        /// 文件的MD5值（十六进制），文件无法读取时返回null
        /// </summary>
        internal static string GetMd5ForFile(string filePath)
        {
            try
            {
                // FileShare.Read lets other readers keep the file open, but opening fails if
                // another handle already has write access; the catch then returns null.
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (MD5 md5 = MD5.Create())
                {
                    // BitConverter gives dash-separated pairs, for example bytes 0x0A,0xFF become
                    // "0A-FF" and then "0AFF".
                    return BitConverter.ToString(md5.ComputeHash(fileStream)).Replace("-", "");
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
