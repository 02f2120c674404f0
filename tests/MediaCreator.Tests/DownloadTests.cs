/*
 * Checks ResumeDownloader and DownloadHelper against a LocalServer that records each request as
 * its path plus range, and can fail, stop halfway or ignore the range for a file. ResumeDownloader
 * tries an FwItem's URLs until one succeeds, resuming from bytes already written, and saves under
 * temp with the URL's file name. DownloadHelper fetches only the first URL into a target folder
 * that it replaces, and it can be cancelled. Events go into a Run, so the asserts can check the
 * start size, completion text and progress after the await.
 */
using RentaZo.Helpers;
using RentaZo.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Xunit;

namespace RentaZo.Tests
{
    [Collection("working folder")]
    public class DownloadTests
    {
        /// <summary>
        /// Started stays -1 until OnStarted fires; Completed holds the error text passed to
        /// OnCompleted.
        /// </summary>
        private class Run
        {
            public bool Result;
            public long Started = -1;
            public string Completed;
            public int Progress;
        }

        private static async Task<Run> download(FwItem item)
        {
            Run run = new Run();
            ResumeDownloader downloader = new ResumeDownloader();
            downloader.OnStarted += size => run.Started = size;
            // Counts events rather than keeping the percent, so a test can tell whether events
            // still arrive later.
            downloader.OnProgressChanged += percent => run.Progress++;
            downloader.OnCompleted += error => run.Completed = error;
            run.Result = await downloader.StartDownloadSync(item);
            return run;
        }

        private static byte[] body(int size)
        {
            // Byte i is i*7 cut to a byte, e.g. byte 40 is 280 - 256 = 24, so bytes placed at a
            // wrong offset usually differ from the source.
            return Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray();
        }

        [Fact]
        public async Task StubFirmwareIsFetchedIntoTempWithItsMd5AndSize()
        {
            // Keeps the catalogue's firmware entry but points its only URL at the local server,
            // which serves the same-named file from the firmware folder.
            FwItem item = (await Config.GetDeviceFwItem("mg-s03", "1.1.0")).Normal;
            string name = Util.getFilenameFromUrl(item.Urls[0]);
            using (LocalServer server = new LocalServer())
            {
                server.Add("/" + name, File.ReadAllBytes(Path.Combine("firmware", name)));
                item.Urls = new List<string>() { server.Prefix + name };

                Run run = await download(item);

                Assert.True(run.Result);
                // ResumeDownloader signals success with an empty string; DownloadHelper below
                // signals it with null.
                Assert.Equal("", run.Completed);
                Assert.Equal(item.Actual_content_size, run.Started);
                string path = Path.Combine("temp", name);
                Assert.Equal(item.Actual_content_size, new FileInfo(path).Length);
                using (MD5 md5 = MD5.Create())
                {
                    // Compared as lowercase hex without dashes, the form the catalogue's Md5 takes
                    // here.
                    Assert.Equal(item.Md5, BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(path))).Replace("-", "").ToLower());
                }
            }
        }

        /// <summary>
        /// The amazonaws.com mirror goes last; the failing one is skipped and the next resumes
        /// where the broken one stopped.
        /// </summary>
        [Fact]
        public async Task MirrorsAreTriedInTurnAndResumeEachOther()
        {
            // 200000 bytes; StopHalfway ends the reply after 100000, the point the next mirror's
            // range starts from.
            byte[] file = body(200000);
            using (LocalServer server = new LocalServer())
            {
                server.Add("/amazonaws.com/fw.bin", file);
                server.Add("/down/fw.bin", file, Reply.NotFound);
                server.Add("/half/fw.bin", file, Reply.StopHalfway);
                FwItem item = new FwItem() { Actual_content_size = file.Length, Urls = new List<string>() {
                    server.Prefix + "amazonaws.com/fw.bin", server.Prefix + "down/fw.bin", server.Prefix + "half/fw.bin" } };

                Run run = await download(item);

                Assert.True(run.Result);
                Assert.Equal("", run.Completed);
                Assert.Equal(file, File.ReadAllBytes(Path.Combine("temp", "fw.bin")));
                // Trace: the first-listed mirror is asked last; down fails from byte 0, half
                // delivers 100000 bytes and stops, and the last request starts at 100000, so the
                // file is completed rather than restarted. Three requests means no mirror was
                // asked twice.
                Assert.Equal(3, server.Requests.Count);
                Assert.Equal("/down/fw.bin bytes=0-", server.Requests[0]);
                Assert.Equal("/half/fw.bin bytes=0-", server.Requests[1]);
                Assert.Equal("/amazonaws.com/fw.bin bytes=100000-", server.Requests[2]);
            }
        }

        [Fact]
        public async Task AMirrorThatIgnoresTheRangeWritesTheFileFromTheStart()
        {
            byte[] file = body(200000);
            using (LocalServer server = new LocalServer())
            {
                server.Add("/half/fw.bin", file, Reply.StopHalfway);
                // IgnoreRange answers a range request with the whole file.
                server.Add("/whole/fw.bin", file, Reply.IgnoreRange);
                FwItem item = new FwItem() { Actual_content_size = file.Length, Urls = new List<string>() {
                    server.Prefix + "half/fw.bin", server.Prefix + "whole/fw.bin" } };

                Run run = await download(item);

                Assert.True(run.Result);
                // The range still starts at 100000, yet the file matches the 200000-byte source,
                // so the full reply replaced the first half instead of being appended after it.
                Assert.Equal("/whole/fw.bin bytes=100000-", server.Requests[1]);
                Assert.Equal(file, File.ReadAllBytes(Path.Combine("temp", "fw.bin")));
            }
        }

        [Fact]
        public async Task EveryMirrorFailingReportsFailed()
        {
            using (LocalServer server = new LocalServer())
            {
                // No files are added, so both URLs fail, and two requests show that each was tried
                // once.
                FwItem item = new FwItem() { Actual_content_size = 1000, Urls = new List<string>() {
                    server.Prefix + "a/fw.bin", server.Prefix + "b/fw.bin" } };

                Run run = await download(item);

                Assert.False(run.Result);
                Assert.Equal("failed", run.Completed);
                Assert.Equal(2, server.Requests.Count);
                // The progress task stops with the run.
                await Task.Delay(300);
                // Two samples taken 500 ms apart must match, proving that no progress events
                // arrive after the failed run returns.
                int progress = run.Progress;
                await Task.Delay(500);
                Assert.Equal(progress, run.Progress);
            }
        }

        [Fact]
        public async Task DownloadHelperReplacesTheTargetFolderWithTheFirstUrl()
        {
            byte[] file = body(50000);
            string folder = Path.GetFullPath("helper");
            Directory.CreateDirectory(folder);
            // old.txt must be gone afterwards, which shows the folder is replaced rather than
            // added to.
            File.WriteAllText(Path.Combine(folder, "old.txt"), "old");
            using (LocalServer server = new LocalServer())
            {
                server.Add("/first/fw.bin", file);
                TaskCompletionSource<string> completed = new TaskCompletionSource<string>();
                DownloadHelper helper = new DownloadHelper();
                helper.OnStarted += size => { };
                helper.OnProgressChanged += percent => { };
                helper.OnCompleted += error => completed.TrySetResult(error);

                // Only the first URL is asked for; the trailing space in the recorded request
                // means no range was sent.
                helper.start(new List<string>() { server.Prefix + "first/fw.bin", server.Prefix + "second/fw.bin" }, folder);

                Assert.Same(completed.Task, await Task.WhenAny(completed.Task, Task.Delay(20000)));
                // A null result is DownloadHelper's success, unlike ResumeDownloader's empty
                // string.
                Assert.Null(await completed.Task);
                Assert.Equal(new[] { "fw.bin" }, Directory.GetFiles(folder).Select(Path.GetFileName));
                Assert.Equal(file, File.ReadAllBytes(Path.Combine(folder, "fw.bin")));
                Assert.Equal(new[] { "/first/fw.bin " }, server.Requests);
            }
        }

        /// <summary>
        /// A cancel stops the transfer, and a target folder that can't be made is reported too.
        /// </summary>
        [Fact]
        public async Task DownloadHelperReportsACancelAndAFolderItCannotMake()
        {
            // A 20000000-byte file is cancelled from the first progress event; the size check
            // after the loop asserts the transfer stopped short.
            byte[] file = body(20000000);
            string notAFolder = Path.GetFullPath("helper-file");
            File.WriteAllText(notAFolder, "file");
            using (LocalServer server = new LocalServer())
            {
                server.Add("/big/fw.bin", file);
                // The second pass names an existing file as the folder; both passes only require a
                // non-null error.
                foreach (string folder in new[] { Path.GetFullPath("helper-cancel"), notAFolder })
                {
                    TaskCompletionSource<string> completed = new TaskCompletionSource<string>();
                    DownloadHelper helper = new DownloadHelper();
                    helper.OnStarted += size => { };
                    helper.OnProgressChanged += percent => helper.cancel();
                    helper.OnCompleted += error => completed.TrySetResult(error);

                    helper.start(new List<string>() { server.Prefix + "big/fw.bin" }, folder);

                    Assert.Same(completed.Task, await Task.WhenAny(completed.Task, Task.Delay(20000)));
                    Assert.NotNull(await completed.Task);
                }
                // Only the cancel pass is checked, since its partial file remains in the folder
                // after the cancel.
                Assert.True(new FileInfo(Path.Combine("helper-cancel", "fw.bin")).Length < file.Length);
            }
        }
    }
}
