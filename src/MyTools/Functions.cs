/*
 * Static helpers shared across the program. They cover text-file reading with encoding detection,
 * byte and stream reading, Unix timestamp conversion in seconds and milliseconds, URL query-string
 * editing and parsing, media-file header sniffing, file-name filtering, and a few system queries:
 * the drive with most free space, short path names, an installed browser, shell commands and
 * redirect following. ReadFileText and IsBinaryFormatFile both pass up to 512 KB from the head of
 * a file to GetFileEncodeType, which uses a byte-order mark or the IsUTF8Bytes scan.
 * IsFFMpegMediaFile asks IsTsFormatFile first and sniffs the first 512 bytes only when that does
 * not return true. Most methods catch every exception and return a default (null, empty, false or
 * the input) instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Net;
using System.Web;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using Ionic.Zip;

namespace MyTools
{
    /// <summary>
    /// 公用函数库
    /// </summary>
    static class Functions
    {
        #region 类变量
        // 生成JSONP Callback方法名
        private static Random _Random = new Random();
        #endregion

        #region 导入函数
        /// <summary>
        /// Win32 call that writes the short form of path into short_path. Given a null buffer and
        /// zero length, it returns the buffer size needed, which the wrapper further down uses for
        /// a two-call pattern.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]  
        private static extern int GetShortPathName([MarshalAs(UnmanagedType.LPTStr)]string path, [MarshalAs(UnmanagedType.LPTStr)]StringBuilder short_path, int short_len); 
        #endregion

        #region CoreV2.0 2015-03-28

        // 快速便捷的文件编码检测方法
        internal static string ReadFileText(string txtPath)
        {
            // A missing file or any read error returns an empty string, so an empty file and a
            // failure look the same to callers.
            string valueContent = string.Empty;
            try
            {
                if (File.Exists(txtPath))
                {
                    // The encoding is detected from the first 512 KB by a separate stream, and
                    // then the file is opened again and read in full with that encoding.
                    Encoding encoding = GetFileEncodeType(txtPath);
                    using (FileStream fileStream = new FileStream(txtPath, FileMode.Open, FileAccess.Read))
                    {
                        using (StreamReader reader = new StreamReader(fileStream, encoding))
                        {
                            valueContent = reader.ReadToEnd();
                        }
                    }
                }
            }
            catch { }
            return valueContent;
        }

        // 快速便捷的文件编码检测方法
        internal static Encoding GetFileEncodeType(string fileName)
        {
            byte[] bytesValue = null;

            using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                // The read limit is 0x10000 * 8 = 524288 bytes (512 KB). Smaller files are read
                // whole, using one Read call for the whole buffer.
                int tempValue = 0x10000 * 8;
                if (tempValue > fileStream.Length)
                {
                    tempValue = (int)fileStream.Length;
                }
                bytesValue = new byte[tempValue];
                fileStream.Read(bytesValue, 0, bytesValue.Length);
                try { fileStream.Close(); fileStream.Dispose(); }
                catch { }
            }

            return GetFileEncodeType(bytesValue);
        }

        // 标记的UTF-8编码首字节不一定成立
        internal static Encoding GetFileEncodeType(byte[] bytesValue)
        {
            // Null or empty input falls back to Encoding.Default, which is the system ANSI code
            // page on .NET Framework.
            if (bytesValue == null || bytesValue.Length <= 0)
            {
                return Encoding.Default;
            }

            // Matching the first two bytes of the UTF-8 byte-order mark (EF BB) is enough to
            // choose UTF-8. Otherwise the buffer is scanned by IsUTF8Bytes. Pure ASCII passes that
            // scan, so it is reported as UTF8.
            if ((bytesValue.Length >= 2 && bytesValue[0] == 239 && bytesValue[1] == 187) 
                || IsUTF8Bytes(bytesValue))
            {
                return Encoding.UTF8;
            }
            else if (bytesValue.Length >= 2 && bytesValue[0] == 254 && bytesValue[1] == 255)
            {
                // FE FF is the big-endian UTF-16 byte-order mark.
                return Encoding.BigEndianUnicode;
            }
            else if (bytesValue.Length >= 2 && bytesValue[0] == 255 && bytesValue[1] == 254)
            {
                // FF FE is the little-endian UTF-16 byte-order mark, and Encoding.Unicode is
                // little-endian.
                return Encoding.Unicode;
            }
            // Data that is neither valid UTF-8 nor marked as UTF-16, binary data included, falls
            // to Encoding.Default.
            return Encoding.Default;
        }

        // 标记的UTF-8编码首字节不一定成立
        private static bool IsUTF8Bytes(byte[] charsData)
        {
            // A value of 1 means the next byte starts a new character. After a lead byte it holds
            // the length of that character's sequence, and each continuation byte counts it down
            // to 1 again.
            int currentNeedBytesCount = 1;
            byte tempByte;
            int totalCheckCount = 0;

            for (int i = 0; i < charsData.Length; i++)
            {
                tempByte = charsData[i];

                if (currentNeedBytesCount == 1)
                {
                    if (tempByte >= 0x80)
                    {
                        // Counts the leading 1 bits, because each shift moves the next bit into
                        // the top position. Example: 0xE4 (1110 0100) shifts to 0xC8 and 0x90,
                        // both with the top bit set, then to 0x20, so the count becomes 3: a lead
                        // byte plus two continuation bytes.
                        while (((tempByte = (byte)(tempByte << 1)) & 0x80) != 0)
                        {
                            currentNeedBytesCount++;
                        }
                        // A lone 10xxxxxx byte leaves the count at 1 and is rejected as a stray
                        // continuation byte. Counts above 6 come from 0xFE and 0xFF. Five- and
                        // six-byte lead bytes are still accepted here.
                        if (currentNeedBytesCount == 1 || currentNeedBytesCount > 6)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    if ((tempByte & 0xC0) != 0x80)
                    {
                        // 非ASCII码部分，后续字节必须以 10 开头
                        return false;
                    }
                    currentNeedBytesCount--;

                    totalCheckCount++;
                    // On buffers of 256 KB or more the scan stops at the first character end after
                    // 1024 continuation bytes, so a large file is judged by its head only.
                    if (charsData.Length >= 0x10000 * 4 && totalCheckCount >= 1024 && currentNeedBytesCount == 1)
                    {
                        // 太大文件或太多中文的检测可能会卡假死，所以最多只检测此文本前1024个UTF-8字符
                        // 0x10000 *4  = 256KB
                        break;
                    }
                }
            }
            // A buffer that ends inside a multi-byte sequence is rejected. Empty input and
            // all-ASCII input both reach true.
            if (currentNeedBytesCount > 1)
            {
                // 循环完成后发现字符应该大于1
                return false;
            }
            return true;
        }

        internal static bool SaveBytesToFile(string filePath, byte[] content)
        {
            bool result = false;
            try
            {
                // Missing parent directories are created first, and FileMode.Create then replaces
                // any existing file. Any exception, including a null content array, yields false.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
                using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                {
                    fileStream.Write(content, 0, content.Length);
                    fileStream.Flush();
                    try { fileStream.Close(); fileStream.Dispose(); }
                    catch { }
                }
                result = true;
            }
            catch { }

            return result;
        }

        internal static byte[] ReadRequestStreamDatas(Stream stream, int maxLength = 5 * 1024 * 1024)
        {
            byte[] requestPostData = null;
            try
            {
                // The whole stream is returned as one array only when its Length is from 1 to
                // maxLength - 1 bytes (default 5 MB); otherwise the result is null. A stream that
                // cannot report Length throws, which is caught and also gives null.
                if (stream != null && stream.CanRead && stream.Length > 0 && stream.Length < maxLength)
                {
                    byte[] bytes = new byte[stream.Length];
                    // BeginRead followed at once by EndRead, with no callback, acts as a blocking
                    // read. A short read is treated as failure and is not retried.
                    int readCount = stream.EndRead(stream.BeginRead(bytes, 0, bytes.Length, null, null));
                    if (readCount > 0 && readCount == bytes.Length)
                    {
                        requestPostData = bytes;
                    }
                }
            }
            catch { }
            return requestPostData;
        }

        internal static byte[] ReadResponseStreamDatas(Stream stream)
        {
            byte[] data = null;
            try
            {
                if (stream != null && stream.CanRead)
                {
                    using (MemoryStream tempMs = new MemoryStream())
                    {
                        // Reads 4096-byte chunks until a read returns 0, so it works for streams
                        // with no known length. An exception at any point discards the partial
                        // data and returns null.
                        while (true)
                        {
                            byte[] bytes = new byte[4096];
                            int readCount = stream.EndRead(stream.BeginRead(bytes, 0, bytes.Length, null, null));
                            if (readCount <= 0)
                            {
                                break;
                            }
                            tempMs.Write(bytes, 0, readCount);
                        }
                        data = tempMs.ToArray();
                    }
                }
            }
            catch { }
            return data;
        }

        internal static DateTime GetTime(string timeStamp)
        {
            DateTime dateTimeStart = new DateTime(1970, 1, 1);
            // Appending seven zeros multiplies the seconds by 10^7, turning them into 100-ns ticks
            // counted from 1970-01-01, which are then shifted to local time. A non-numeric string
            // throws FormatException to the caller.
            long lTime = long.Parse(timeStamp + "0000000");
            TimeSpan toNow = new TimeSpan(lTime); //toNow就是要提取的是时间,比如时间戳：1298907750，提取出来就是 2011/02/28 15:42:30
            return TimeZone.CurrentTimeZone.ToLocalTime(dateTimeStart.Add(toNow));
        }

        internal static long CreateTimeStampCode(DateTime dateTime)
        {
            // Gives whole seconds since 1970-01-01 UTC, and the cast truncates any fraction.
            // ToUniversalTime treats a DateTime of Unspecified kind as local time.
            long result = (long)(dateTime.ToUniversalTime() - (new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc))).TotalSeconds;
            return result;
        }

        internal static DateTime GetJQueryTime(string timeStamp)
        {
            DateTime dateTimeStart = new DateTime(1970, 1, 1);
            // Same as GetTime, but the stamp is in milliseconds: four zeros turn milliseconds into
            // ticks, since 1 ms is 10,000 ticks.
            long lTime = long.Parse(timeStamp + "0000");
            TimeSpan toNow = new TimeSpan(lTime);
            return TimeZone.CurrentTimeZone.ToLocalTime(dateTimeStart.Add(toNow));
        }

        internal static long CreateJQueryTimeStampCode(DateTime dateTime)
        {
            // Millisecond counterpart of CreateTimeStampCode, in the unit that JavaScript
            // Date.getTime uses.
            long result = (long)(dateTime.ToUniversalTime() - (new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc))).TotalMilliseconds;
            return result;
        }

        internal static string GetStringValueByRegex(string valueContent, string keyName, string regexCode)
        {
            string dataValue = null;
            try
            {
                // keyName names a group in regexCode, and only the first match is used. No match
                // gives an empty string, while an invalid pattern or null input is caught and
                // gives null.
                Regex tempRegex = new Regex(regexCode, RegexOptions.IgnoreCase);
                MatchCollection mc = tempRegex.Matches(valueContent);
                if (mc.Count > 0)
                {
                    dataValue = mc[0].Groups[keyName].Value;
                }
                else { dataValue = string.Empty; }
            }
            catch { }
            return dataValue;
        }

        internal static string StartArgsToString(string[] args)
        {
            string result = "";
            if (args != null && args.Length > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (string item in args)
                {
                    // Each argument is wrapped in double quotes and followed by a space, and the
                    // final Trim drops the last space. Example: {a, b c} gives "a" "b c".
                    sb.Append(string.Format("\"{0}\" ", item));
                }
                result = sb.ToString().Trim();
            }
            return result;
        }

        internal static bool IsDirectoryCanWriteFile(string dirPath)
        {
            bool result = false;
            // On Windows NT 6 and later, writability is tested by creating and then deleting a
            // probe file. Older systems are assumed writable.
            if (Environment.OSVersion.Version.Major >= 6)
            {
                string filePath = Path.Combine(dirPath, "SystemIO.VF");
                // Up to three create attempts, 5 ms apart; the first success sets result and
                // stops. An existing file with the probe name is overwritten and then deleted.
                for (int i = 0; i < 3; i++)
                {
                    try { using (new FileStream(filePath, FileMode.Create)) { result = true; }; break; }
                    catch { Thread.Sleep(5); }
                }
                // Deletion is retried the same way, but its outcome does not change the result.
                for (int i = 0; i < 3; i++)
                {
                    try { if (File.Exists(filePath)) { File.Delete(filePath); }; break; }
                    catch { Thread.Sleep(5); }
                }
            }
            else { result = true; }
            return result;
        }

        internal static string ToUnicodeString(string value)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                if (!string.IsNullOrEmpty(value))
                {
                    //将每一个字符循环，转成“\\u+字问代码”的形式，输出
                    for (int i = 0; i < value.Length; i++)
                    {
                        sb.Append("\\u");
                        sb.Append(((int)value[i]).ToString("x4"));
                    }
                }
                return sb.ToString();
            }
            catch { return value; }
        }

        internal static string FromUnicodeString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            try
            {
                // Regex.Unescape reverses ToUnicodeString and also decodes other regex escapes
                // such as \n and \t. A malformed escape throws, and the input is then returned
                // unchanged.
                return System.Text.RegularExpressions.Regex.Unescape(value);
            }
            catch
            {
                return value;
            }
        }

        internal static System.Drawing.Image GetImageFromFile(string imagePath)
        {
            if (string.IsNullOrEmpty(imagePath) || (!string.IsNullOrEmpty(imagePath) && !File.Exists(imagePath)))
            {
                return null;
            }
            try
            {
                using (FileStream fileStream = new FileStream(imagePath, FileMode.Open, FileAccess.Read))
                {
                    // The file is copied into memory so its handle is released when the using
                    // block ends. The MemoryStream is left open because Image.FromStream needs its
                    // stream for the image's whole lifetime.
                    Byte[] fileData = new Byte[fileStream.Length];
                    fileStream.Read(fileData, 0, fileData.Length);
                    MemoryStream ms = new MemoryStream(fileData);
                    ms.Position = 0;
                    System.Drawing.Image image = System.Drawing.Image.FromStream(ms);
                    return image;
                }
            }
            catch
            {
                return null;
            }
        }

        internal static bool? IsFFMpegMediaFile(string mediaFile)
        {
            bool? result = null;
            try
            {
                // IsTsFormatFile 此函数无法检测部分视频文件的切片是否为PEG格式
                result = IsTsFormatFile(mediaFile);
                // A true result from the TS check returns at once. False or null from it falls
                // through to header sniffing.
                if (result == true)
                {
                    return result;
                }
                result = null;

                byte[] headerData = null;
                try
                {
                    using (FileStream fileStream = new FileStream(mediaFile,
                        FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        // At most the first 512 bytes are read. FileShare.ReadWrite lets the open
                        // succeed while another process is still writing the file.
                        headerData = new byte[fileStream.Length > 512 ? 512 : fileStream.Length];
                        fileStream.Read(headerData, 0, headerData.Length);
                    }
                }
                catch { }

                // From here the result is false unless a signature below matches, which includes
                // the case where the header could not be read.
                result = false;
                if (headerData != null)
                {
                    // FFMpeg系列  G@可以匹配PEG等视频格式，如TS音频，CopyRight
                    if (headerData.Length >= 2 && headerData[0] == 71 && headerData[1] == 64)
                    {
                        // The first byte, 71 (0x47), is the MPEG transport-stream sync byte.
                        result = true;
                    }

                    //FFMpeg的 AAC文件符合此编码 包括FFMPEG-PHP本身写入的内容
                    if (headerData.Length >= 48 && headerData[25] == 70 && headerData[26] == 70 && headerData[27] == 109 && headerData[28] == 112
                                && headerData[29] == 101 && headerData[30] == 103 && headerData[32] == 83 && headerData[33] == 101 && headerData[34] == 114
                                && headerData[35] == 118 && headerData[36] == 105 && headerData[37] == 99 && headerData[38] == 101)
                    {
                        // Fixed byte values at offsets 25 to 38 (offset 31 excluded) are compared.
                        // A header shorter than 48 bytes skips this test.
                        result = true;
                    }
                }
            }
            catch { }
            return result;
        }

        internal static bool? IsTsFormatFile(string fileName)
        {
            bool? result = null;
            try
            {
                // Opening fails if another process holds the file for writing, because only delete
                // sharing is allowed. That error and any other are caught and give null.
                using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Delete))
                {
                    // FFMpeg的TS文件识别仍有问题
                    long checkCount = (fileStream.Length / 188);
                    // Tests the first byte of each of the first five whole 188-byte packets.
                    // Example: a 600-byte file has 600 / 188 = 3 packets, so offsets 0, 188 and
                    // 376 are tested for 71.
                    if (checkCount > 5)
                    {
                        checkCount = 5;
                    }
                    // 不足一个TS包（188字节）的文件不是TS文件
                    bool? isTsFile = checkCount > 0;
                    for (int i = 0; i < checkCount; i++)
                    {
                        long tempPosition = i * 188;
                        if (fileStream.Position != tempPosition)
                        {
                            fileStream.Position = tempPosition;
                        }
                        // A seek that does not land where requested gives null (unknown) rather
                        // than false.
                        if (fileStream.Position == tempPosition)
                        {
                            if (fileStream.ReadByte() != 71)
                            {
                                isTsFile = false;
                                break;
                            }
                        }
                        else
                        {
                            isTsFile = null;
                            break;
                        }
                    }
                    result = isTsFile;
                    try { fileStream.Close(); fileStream.Dispose(); }
                    catch { }
                }
            }
            catch { }
            return result;
        }

        internal static bool? IsBinaryFormatFile(string fileName)
        {
            bool? result = null;

            byte[] bytesValue = null;
            using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                // Reads the same 512 KB head as GetFileEncodeType. There is no catch here, so a
                // missing or locked file throws to the caller.
                int readCount = 0x10000 * 8;
                if (readCount > fileStream.Length)
                {
                    readCount = (int)fileStream.Length;
                }
                bytesValue = new byte[readCount];
                fileStream.Read(bytesValue, 0, bytesValue.Length);
                try { fileStream.Close(); fileStream.Dispose(); }
                catch { }
            }

            Encoding tempEncoding = GetFileEncodeType(bytesValue);
            // NULs are counted only when no UTF-8 or UTF-16 signature was found. Data recognised
            // as UTF-8 or UTF-16 is reported as not binary.
            if (tempEncoding == Encoding.Default)
            {
                byte[] tempBytesValue = null;
                // At most the first 64 KB (0x10000 bytes) is decoded for the NUL count.
                if (bytesValue.Length > 0x10000)
                {
                    tempBytesValue = new byte[0x10000];
                    Array.Copy(bytesValue, tempBytesValue, tempBytesValue.Length);
                }
                else
                {
                    tempBytesValue = bytesValue;
                }

                int foundCount = 0;
                string content = tempEncoding.GetString(tempBytesValue);
                foreach (char item in content)
                {
                    if (item == 0) foundCount++;
                }
                // The data is binary when NUL chars exceed 0.1 percent of the decoded chars.
                // Example: 70 NULs in 65536 chars is about 0.107 percent, so true; 65 is about
                // 0.099 percent, so false. An empty file keeps null.
                if (content.Length > 0) result = (foundCount * 100.0 / content.Length) > 0.1;
            }
            else
            {
                result = false;
            }

            return result;
        }

        internal static string GetSafeFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }
            // Strips the nine characters that Windows forbids in file names. Null or empty input
            // is returned as it is.
            return fileName.Replace("\\", string.Empty)
                .Replace("/", string.Empty)
                .Replace(":", string.Empty)
                .Replace("*", string.Empty)
                .Replace("?", string.Empty)
                .Replace("\"", string.Empty)
                .Replace("<", string.Empty)
                .Replace(">", string.Empty)
                .Replace("|", string.Empty);
        }

        internal static string SpecialCharacterFilter(string chars)
        {
            if (string.IsNullOrEmpty(chars))
            {
                return chars;
            }
            try
            {
                StringBuilder sb = new StringBuilder();
                foreach (char c in chars)
                {
                    string tempChar = c.ToString();
                    // Each char is encoded and decoded with Encoding.Default and kept only if it
                    // comes back unchanged, so characters the ANSI code page cannot represent are
                    // dropped. Surrogate pairs are tested one half at a time, so characters
                    // outside the BMP are dropped too.
                    byte[] tempBytes = Encoding.Default.GetBytes(tempChar);
                    string valueContent = Encoding.Default.GetString(tempBytes);
                    if (valueContent == tempChar)
                    {
                        sb.Append(c);
                    }
                }
                chars = sb.ToString();
            }
            catch { }
            return chars;
        }

        // 提取一级域名
        internal static string GetTopDomainName(string domain)
        {
            string result = null;
            try
            {
                // A null domain throws here; the catch leaves result null, and the fallback below
                // then returns null.
                domain = domain.Trim().ToLower();
                // The suffixes are searched in this order, so .com.cn and .gov.cn are tried before
                // .cn and .com. The first suffix the host ends with wins.
                string allTopDomain = ".com.cn|.gov.cn|.cn|.com|.net|.org|.so|.co|.mobi|.tel|.biz|.info|.name|.me|.cc|.tv|.asiz|.hk";

                if (domain.StartsWith("http://"))
                {
                    domain = domain.Replace("http://", "");
                }
                if (domain.StartsWith("https://"))
                {
                    domain = domain.Replace("https://", "");
                }
                if (domain.StartsWith("www."))
                {
                    domain = domain.Substring("www.".Length);
                }
                // Everything from the first slash on is dropped. A port such as :8080 stays, and
                // then no suffix matches.
                if (domain.IndexOf("/") > 0)
                {
                    domain = domain.Substring(0, domain.IndexOf("/"));
                }

                foreach (string item in allTopDomain.Split('|'))
                {
                    if (domain.EndsWith(item))
                    {
                        domain = domain.Substring(0, domain.Length - item.Length);
                        // Everything up to the last remaining dot is removed, leaving one label.
                        // Example: x.y.com.cn/p becomes x.y.com.cn, then x.y, then y, and the
                        // result is y.com.cn.
                        if (domain.LastIndexOf(".") > 0)
                        {
                            domain = domain.Replace(domain.Substring(0, domain.LastIndexOf(".") + 1), "");
                        }
                        result = domain + item;
                        break;
                    }
                }
            }
            catch { }

            // With no suffix match, the cleaned host is returned as it stands, e.g. a.sample.de.
            if (string.IsNullOrEmpty(result))
            {
                result = domain;
            }

            return result;
        }

        internal static string GetMaxFreeSpaceDrivePath(out long freeSpaceSize)
        {
            string result = null;
            freeSpaceSize = 0;
            try
            {
                DriveInfo[] allDrivers = DriveInfo.GetDrives();
                foreach (DriveInfo item in allDrivers)
                {
                    try
                    {
                        if (item.IsReady)
                        {
                            // Only ready fixed and RAM drives count, and a drive whose properties
                            // throw is skipped. On a tie the first drive found is kept. If no
                            // drive has free space above 0, the result is null and the size 0.
                            if (item.DriveType == DriveType.Fixed || item.DriveType == DriveType.Ram)
                            {
                                if (item.TotalFreeSpace > freeSpaceSize)
                                {
                                    freeSpaceSize = item.TotalFreeSpace;
                                    result = item.Name;
                                }
                            }
                        }
                    }
                    catch { continue; }
                }
            }
            catch { }
            return result;
        }

        internal static string InvalidFileNameFilter(string fileName)
        {
            string result = fileName;
            try
            {
                // Same removal as GetSafeFileName, but surrounding whitespace is trimmed first.
                // Null input throws inside the try and comes back as null.
                result = result.Trim();
                result = result.Replace(@"\", "").Replace(@"/", "").Replace(@":", "").Replace(@"*", "")
                    .Replace(@"?", "").Replace("\"", "").Replace("<", "").Replace(">", "").Replace("|", "");
            }
            catch { }
            return result;
        }

        internal static int GetFolderDeepCount(string dirPath)
        {
            int result = 0;
            try
            {
                // Trims separators and spaces from both ends, then counts how many times
                // GetDirectoryName can climb before it returns null, up to 0x24 = 36 times.
                // Example: C:\a\b gives C:\a, then C:\, then null, so the count is 2.
                string tempPath = dirPath.Trim(new char[] { '\\', '/', Path.DirectorySeparatorChar, ' ' });
                for (int i = 0; i < 0x24; i++)
                {
                    tempPath = Path.GetDirectoryName(tempPath);
                    if (tempPath == null) break;
                    result++;
                }
            }
            catch { }
            return result;
        }

        internal static DateTime E8ZoneTimeToLocalTime(string timeString)
        {
            return UtcTimeToLocalTime(E8ZoneTimeToUtcTime(timeString));
        }

        internal static DateTime E8ZoneTimeToUtcTime(string timeString)
        {
            DateTime result = DateTime.MinValue;
            try
            {
                DateTime time = Convert.ToDateTime(timeString);
                // The parsed wall-clock time is taken as UTC+8 and moved back 8 hours, so 08:00
                // becomes 00:00 UTC. Parsing uses the current culture, and a failure returns
                // DateTime.MinValue.
                result = new DateTime(time.Ticks, DateTimeKind.Utc).AddHours(-8);
            }
            catch { }
            return result;
        }

        internal static DateTime UtcTimeToLocalTime(DateTime utcTime)
        {
            return TimeZone.CurrentTimeZone.ToLocalTime(utcTime);
        }

        internal static string GetRedirectUrl(string sourceUrl)
        {
            string headerUrl = sourceUrl;
            // Follows Location headers by hand for at most 32 hops and returns the last URL
            // reached. A response without Location ends the loop. So does any request error,
            // including the WebException that HttpWebRequest throws for 4xx and 5xx status codes.
            for (int redirectCount = 0; redirectCount < 32; redirectCount++)
            {
                bool lastIsRedirect = false;
                HttpWebResponse webResponse = null;
                try
                {
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(headerUrl);
                    webRequest.Method = "GET";
                    webRequest.ContentType = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
                    webRequest.UserAgent = "Mozilla/5.0 (Windows NT 6.1; Trident/7.0; rv:11.0) like Gecko";
                    // 支持GZIP读取的设置
                    webRequest.Headers.Add("Accept-Encoding", "gzip,deflate");
                    webRequest.Headers.Add("Accept-Language", "en-us,en");
                    webRequest.Proxy = null;
                    // Automatic redirects are off so that each Location header can be read and
                    // followed here.
                    webRequest.AllowAutoRedirect = false;
                    webResponse = (HttpWebResponse)webRequest.GetResponse();

                    if (webResponse != null && webResponse.Headers["Location"] != null)
                    {
                        headerUrl = webResponse.Headers["Location"];
                        // Protocol-relative locations get "http:"; relative paths are resolved against
                        // the URL just requested.
                        if (headerUrl.StartsWith("//"))
                        {
                            headerUrl = "http:" + headerUrl;
                        }
                        else if (!Uri.IsWellFormedUriString(headerUrl, UriKind.Absolute))
                        {
                            headerUrl = new Uri(webRequest.RequestUri, headerUrl).AbsoluteUri;
                        }
                        lastIsRedirect = true;
                    }
                }
                catch { }
                finally
                {
                    // The response is closed on every pass so that no connection is left open
                    // between hops.
                    try { if (webResponse != null) { webResponse.Close(); } }
                    catch { }
                }

                if (!lastIsRedirect)
                {
                    break;
                }
            }
            return headerUrl;
        }

        internal static string GetShortPathName(string fileName)
        {
            string result = null;
            try
            {
                int resultCount = 0;
                // The first call, with a null buffer, asks for the length needed, and the second
                // fills a buffer of that size. If either call fails, result ends up empty and the
                // empty check below returns the original name.
                resultCount = GetShortPathName(fileName, null, 0);
                if (resultCount == 0) { result = fileName; }
                StringBuilder sbPath = new StringBuilder(resultCount);
                resultCount = GetShortPathName(fileName, sbPath, resultCount);
                if (resultCount == 0) { result = fileName; }
                result = sbPath.ToString();
            }
            catch { }
            if (string.IsNullOrEmpty(result)) { result = fileName; }
            return result;
        }

        internal static string GetLocalBrowsePath()
        {
            string resultPath = null;

            string tempPath = "";
            // Each candidate is tried only while tempPath still does not exist, so the first
            // existing executable in the list wins. On 64-bit systems the ProgramFilesX86 folder
            // is tried before ProgramFiles.
            string path_ProgramFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            string path_ProgramFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            string path_ApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string path_LocalApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            try
            {
                // Chrome    
                if (Environment.Is64BitOperatingSystem) { tempPath = Path.Combine(path_ProgramFilesX86, "Google\\Chrome\\Application\\chrome.exe"); }
                if (!File.Exists(tempPath)) { tempPath = Path.Combine(path_ProgramFiles, "Google\\Chrome\\Application\\chrome.exe"); }

                // Firefox
                if (!File.Exists(tempPath))
                {
                    if (Environment.Is64BitOperatingSystem) { tempPath = Path.Combine(path_ProgramFilesX86, "Mozilla Firefox\\firefox.exe"); }
                    if (!File.Exists(tempPath)) { tempPath = Path.Combine(path_ProgramFiles, "Mozilla Firefox\\firefox.exe"); }
                }

                // Opera
                if (!File.Exists(tempPath))
                {
                    if (Environment.Is64BitOperatingSystem) { tempPath = Path.Combine(path_ProgramFilesX86, "Opera\\launcher.exe"); }
                    if (!File.Exists(tempPath)) { tempPath = Path.Combine(path_ProgramFiles, "Opera\\launcher.exe"); }
                }

                // 360 Safe Browser
                if (!File.Exists(tempPath)) { tempPath = Path.Combine(path_LocalApplicationData, "360Chrome\\Chrome\\Application\\360chrome.exe"); }
                if (!File.Exists(tempPath)) { tempPath = Path.Combine(path_ApplicationData, "360se6\\Application\\360se.exe"); }

                // QQ Browser
                if (!File.Exists(tempPath))
                {
                    if (Environment.Is64BitOperatingSystem) { tempPath = Path.Combine(path_ProgramFilesX86, "Tencent\\QQBrowser\\QQBrowser.exe"); }
                    if (!File.Exists(tempPath)) { tempPath = Path.Combine(path_ProgramFiles, "Tencent\\QQBrowser\\QQBrowser.exe"); }
                }

                // Baidu Browser
                if (!File.Exists(tempPath))
                {
                    string path_BaiduBrowser = Path.Combine(path_LocalApplicationData, "Baidu\\BaiduBrowser");
                    if (Directory.Exists(path_BaiduBrowser))
                    {
                        // Searches the whole folder tree and takes the first match; the order of
                        // the results is not defined.
                        string[] goalFiles = Directory.GetFiles(path_BaiduBrowser, "baidubrowser.exe", SearchOption.AllDirectories);
                        if (goalFiles != null && goalFiles.Length > 0) { tempPath = goalFiles[0]; }
                    }
                }

                // 2345 Browser
                if (!File.Exists(tempPath))
                {
                    if (Environment.Is64BitOperatingSystem) { tempPath = Path.Combine(path_ProgramFilesX86, "2345Soft\\2345Explorer\\2345Explorer.exe"); }
                    if (!File.Exists(tempPath)) { tempPath = Path.Combine(path_ProgramFiles, "2345Soft\\2345Explorer\\2345Explorer.exe"); }
                }

                // 猎豹浏览器
                if (!File.Exists(tempPath))
                {
                    tempPath = Path.Combine(path_LocalApplicationData, "liebao\\liebao.exe");
                }
            }
            catch { }

            // Browser Unrecommended !!!
            try
            {
                // This last fallback has its own try, so an error in the list above does not
                // prevent it.
                if (!File.Exists(tempPath))
                {
                    if (Environment.Is64BitOperatingSystem) { tempPath = Path.Combine(path_ProgramFilesX86, "Internet Explorer\\iexplore.exe"); }
                    if (!File.Exists(tempPath)) { tempPath = Path.Combine(path_ProgramFiles, "Internet Explorer\\iexplore.exe"); }
                }
            }
            catch { }

            // If no candidate exists, null is returned.
            try { if (File.Exists(tempPath)) { resultPath = tempPath; } }
            catch { }
            return resultPath;
        }

        internal static string RunCmd(string command)
        {
            Process process = new Process();
            process.StartInfo.FileName = "cmd.exe";
            // The command goes to cmd.exe /c unchanged, so shell syntax such as && and pipes
            // works, and quoting is left to the caller.
            process.StartInfo.Arguments = "/c " + command;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            using (process)
            {
                process.Start();
                // Standard error is drained in the background and dropped, so heavy error output
                // can't block the child; only standard output is returned.
                process.BeginErrorReadLine();
                // Blocks until the child closes its output. The exit code is not checked.
                return process.StandardOutput.ReadToEnd();
            }
        }

        internal static string CreateJQueryCallMethodName()
        {
            // Builds jQuery1, then a digit from 1 to 3, three numbers from 100000 to 999998, an
            // underscore and the current millisecond timestamp, in the form of the JSONP callback
            // names that jQuery generates.
            return string.Format("jQuery1{0}{1}{2}{3}_{4}", _Random.Next(1, 4), _Random.Next(100000, 999999), _Random.Next(100000, 999999),
                _Random.Next(100000, 999999), CreateJQueryTimeStampCode(DateTime.Now).ToString());
        }

        internal static string AddUrlQueryString(string webUrl, string keyName, string dataValue)
        {
            string resultUrl = webUrl;
            try
            {
                // The key is left alone if "?key=" or "&key=" already appears anywhere; the value is
                // not URL-encoded.
                if (!string.IsNullOrEmpty(webUrl) && !string.IsNullOrEmpty(keyName) && webUrl.IndexOf("?" + keyName + "=") < 0 && webUrl.IndexOf("&" + keyName + "=") < 0)
                {
                    // Example: (/p, k, 1) gives /p?k=1, and (/p?a=2, k, 1) gives /p?a=2&k=1.
                    if (webUrl.IndexOf("?") >= 0)
                    {
                        resultUrl = string.Format("{0}&{1}={2}", webUrl, keyName, dataValue);
                    }
                    else
                    {
                        resultUrl = string.Format("{0}?{1}={2}", webUrl, keyName, dataValue);
                    }
                }
            }
            catch { }
            return resultUrl;
        }

        internal static string RemoveUrlQueryString(string webUrl, string keyName)
        {
            string resultUrl = webUrl;
            try
            {
                string tempKeyName = "?" + keyName + "=";
                // A key at the head of the query is removed together with the "&" after it, so the
                // next parameter follows the "?".
                if (webUrl.IndexOf(tempKeyName) >= 0)
                {
                    // Example: /p?k=1&a=2 keeps the ? and drops k=1&, giving /p?a=2. /p?k=1 is cut
                    // at the ?, giving /p. A null webUrl throws and is returned as null.
                    if (webUrl.IndexOf("&", webUrl.IndexOf(tempKeyName) + tempKeyName.Length) >= 0)
                    {
                        resultUrl = webUrl.Substring(0, webUrl.IndexOf(tempKeyName) + 1) +
                            webUrl.Substring(webUrl.IndexOf("&", webUrl.IndexOf(tempKeyName) + tempKeyName.Length) + 1);
                    }
                    else
                    {
                        resultUrl = webUrl.Substring(0, webUrl.IndexOf(tempKeyName));
                    }
                }

                tempKeyName = "&" + keyName + "=";
                // This search runs on the result above, so a key after both "?" and "&" is removed
                // from both places.
                if (resultUrl.IndexOf(tempKeyName) >= 0)
                {
                    // Here the & before the pair is removed and the one after it is kept, so
                    // /p?a=2&k=1&b=3 becomes /p?a=2&b=3. A trailing &k=1 is simply cut off. Only
                    // the first such occurrence is removed.
                    if (resultUrl.IndexOf("&", resultUrl.IndexOf(tempKeyName) + tempKeyName.Length) >= 0)
                    {
                        resultUrl = resultUrl.Substring(0, resultUrl.IndexOf(tempKeyName)) +
                            resultUrl.Substring(resultUrl.IndexOf("&", resultUrl.IndexOf(tempKeyName) + tempKeyName.Length));
                    }
                    else
                    {
                        resultUrl = resultUrl.Substring(0, resultUrl.IndexOf(tempKeyName));
                    }
                }

                if (resultUrl.EndsWith("?"))
                {
                    resultUrl = resultUrl.TrimEnd(new char[] { '?' });
                }
            }
            catch { }
            return resultUrl;
        }

        internal static string GetUrlQueryString(string webUrl, string keyName)
        {
            string resultValue = null;
            try
            {
                Dictionary<string, string> parseDict = UrlQueryStringParse(webUrl);
                // Keys are matched case-sensitively, and values stay URL-encoded as they appear in
                // the URL. A missing key gives null.
                if (parseDict != null && parseDict.ContainsKey(keyName))
                {
                    resultValue = parseDict[keyName];
                }
            }
            catch { }
            return resultValue;
        }

        internal static Dictionary<string, string> UrlQueryStringParse(string webUrl)
        {
            Dictionary<string, string> resultDict = new Dictionary<string, string>();
            try
            {
                if (!string.IsNullOrEmpty(webUrl) && webUrl.IndexOf("?") >= 0)
                {
                    string oldQueryString = webUrl.Substring(webUrl.IndexOf("?")).TrimStart(new char[] { '?' });
                    string[] splitDatas = oldQueryString.Split(new char[] { '&' });
                    if (splitDatas != null && splitDatas.Length > 0)
                    {
                        string tempKeyName, tempValue;
                        foreach (string item in splitDatas)
                        {
                            // Pieces without = are ignored, and a repeated key keeps its last
                            // value. Only the first = splits a piece, so a=b=c gives key a and
                            // value b=c. Null or empty input gives an empty dictionary.
                            if (item.IndexOf("=") >= 0)
                            {
                                tempKeyName = item.Substring(0, item.IndexOf("="));
                                tempValue = item.Substring(item.IndexOf("=") + 1);
                                resultDict[tempKeyName] = tempValue;
                            }
                        }
                    }
                }
            }
            catch { }
            return resultDict;
        }

        #endregion

    }
}
