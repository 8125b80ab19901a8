/*
 * Tests MyTools.Functions against real files, text samples and a local HttpListener. Each test
 * creates its own inputs and removes them in finally blocks or by explicit deletes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using MyTools;
using Xunit;

namespace DorleNex.Updater.Tests
{
    /// <summary>
    /// MyTools.Functions 的文件、文本与网址函数
    /// </summary>
    public class FunctionsTests
    {
        [Fact]
        public void FileFunctionsReadSaveAndJudgeFiles()
        {
            string text = Sandbox.InBase("functions-text.txt");
            string image = Sandbox.InBase("functions-image.png");
            File.WriteAllText(text, "hello");
            // A real 4x4 PNG is written so that GetImageFromFile has a decodable image.
            using (var bitmap = new Bitmap(4, 4)) { bitmap.Save(image, System.Drawing.Imaging.ImageFormat.Png); }
            try
            {
                // 另一程序只读打开、不许写入时，读取仍然成功
                using (new FileStream(text, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (new FileStream(image, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The handles above allow only reading, so these calls succeed only if the
                    // files are opened for reading with read sharing.
                    Assert.Equal("hello", Functions.ReadFileText(text));
                    Assert.NotNull(Functions.GetImageFromFile(image));
                }
                // 不足一个 TS 包的文件不是媒体文件
                Assert.False(Functions.IsTsFormatFile(text));
                // IsFFMpegMediaFile is also expected to reject the 5-byte text file.
                Assert.False(Functions.IsFFMpegMediaFile(text));
                // 不带目录的文件名存在当前目录
                Assert.True(Functions.SaveBytesToFile("functions-saved.bin", new byte[] { 1 }));
                // A bare name resolves against the process's current directory, not BaseDir, so it
                // is deleted here rather than through Sandbox.Remove.
                File.Delete("functions-saved.bin");
            }
            finally
            {
                // Runs even when an assertion throws, so the two files never carry over into later
                // tests.
                Sandbox.Remove("functions-text.txt", "functions-image.png");
            }
        }

        [Fact]
        public void TextFunctionsKeepWholeCharactersAndLabels()
        {
            Assert.Equal("\\u0041\\u4e2d", Functions.ToUnicodeString("A中"));
            Assert.Equal("A中", Functions.FromUnicodeString(Functions.ToUnicodeString("A中")));
            // The expected result keeps only the last two labels; the scheme, subdomain and path
            // are dropped.
            Assert.Equal("community.com", Functions.GetTopDomainName("http://example.community.com/path"));
            // A leading www label is dropped, but "www" inside a label stays.
            Assert.Equal("shopwww.com", Functions.GetTopDomainName("www.shopwww.com"));

            // 300 KB 的 UTF-8 文本，第 1024 个后续字节正落在一个三字节字符中间
            byte[] utf8 = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("中é", 300 * 1024 / 5)));
            // IsUTF8Bytes is private and is reached by reflection; if the name changes, GetMethod
            // returns null and Invoke throws.
            MethodInfo isUtf8 = typeof(Functions).GetMethod("IsUTF8Bytes", BindingFlags.NonPublic | BindingFlags.Static);
            // 61440 repeats of the 5-byte pair (3 bytes for 中, 2 for é) give 307200 valid UTF-8
            // bytes, so true is expected.
            Assert.True((bool)isUtf8.Invoke(null, new object[] { utf8 }));
        }

        [Fact]
        public void GetRedirectUrlFollowsARelativeLocation()
        {
            // The port is fixed, so Start throws and the test fails if another process holds it.
            string prefix = "http://127.0.0.1:47381/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            // A background thread cannot keep the test process alive while it is blocked in
            // GetContext.
            new Thread(() =>
            {
                try
                {
                    // Serves requests until listener.Close makes GetContext throw; the empty catch
                    // ends the loop.
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        if (context.Request.Url.AbsolutePath == "/start")
                        {
                            // Only /start redirects, with a relative Location; any other path,
                            // including /final, gets an empty 200 response.
                            context.Response.StatusCode = 302;
                            context.Response.AddHeader("Location", "/final");
                        }
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            try
            {
                // Passes only if the relative Location is resolved against the request URL into an
                // absolute one.
                Assert.Equal(prefix + "final", Functions.GetRedirectUrl(prefix + "start"));
            }
            finally
            {
                listener.Close();
            }
        }
    }
}
