/*
 * Checks model validation, the version and drive helpers, and Log's level filter, using small
 * hand-built values. unzipped gives a valid FwItem that the tests then break one field at a time.
 */
using RentaZo.Helpers;
using RentaZo.Models;
using System.Collections.Generic;
using System.Diagnostics;
using Xunit;

namespace RentaZo.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// Valid as built: every required field is set and Copy is left false, so Source_path is
        /// required.
        /// </summary>
        private static FwItem unzipped()
        {
            return new FwItem() { Required_disk_size = 1, Md5 = "m", Actual_content_size = 1,
                Urls = new List<string>() { "http://127.0.0.1:8000/fw.zip" }, Source_path = "S", Target_path = "T" };
        }

        [Fact]
        public void FwItemNeedsSourcePathOnlyWhenItIsNotCopied()
        {
            FwItem item = unzipped();
            Assert.True(item.isValid());
            // Trace: an empty Source_path fails; setting Copy makes the item pass again; with no
            // URLs it fails regardless of Copy.
            item.Source_path = "";
            Assert.False(item.isValid());
            item.Copy = true;
            Assert.True(item.isValid());
            item.Urls.Clear();
            Assert.False(item.isValid());
            Assert.False(FwItem.isValid(null));
        }

        [Fact]
        public void DeviceFwItemChecksRecoveryOnlyWhenPresent()
        {
            DeviceFwItem item = new DeviceFwItem() { Normal = unzipped() };
            Assert.True(item.isValid());
            // A present but empty Recovery fails, and a null Normal fails through the static
            // check.
            item.Recovery = new FwItem();
            Assert.False(item.isValid());
            item.Recovery = unzipped();
            item.Normal = null;
            Assert.False(DeviceFwItem.isValid(item));
        }

        [Fact]
        public void AppItemUrlFallsBackToDefault()
        {
            AppItem app = new AppItem() { Version = 10007, Url = new Dictionary<string, string>() {
                { "default", "http://127.0.0.1/en" }, { "ko-KR", "http://127.0.0.1/ko" } } };
            // Trace: "ko-KR" has its own entry; "fr-FR" has none and takes "default". Without a
            // default entry the item is invalid.
            Assert.Equal("http://127.0.0.1/ko", app.getUrl("ko-KR"));
            Assert.Equal("http://127.0.0.1/en", app.getUrl("fr-FR"));
            app.Url.Remove("default");
            Assert.False(AppItem.isValid(app));
            app.Url = null;
            // ToString prints a null Url as "null" instead of throwing.
            Assert.Equal("AppItem{url: null, version: 10007}", app.ToString());
        }

        [Fact]
        public void DeviceInfoNeedsItsTextsAndNoEmptyReleaseNote()
        {
            DeviceInfo device = new DeviceInfo() { Name = "N", Model = "M", Image = "/Resources/img_stick.png",
                Release_notes = new Dictionary<string, string>() };
            // An empty Release_notes dictionary passes, but an entry holding an empty string
            // fails, and so do an empty Image and a null dictionary.
            Assert.True(device.isValid());
            device.Release_notes["default"] = "";
            Assert.False(device.isValid());
            device.Release_notes["default"] = "http://127.0.0.1/notes";
            device.Image = "";
            Assert.False(device.isValid());
            device.Image = "/Resources/img_stick.png";
            device.Release_notes = null;
            Assert.False(device.isValid());
        }

        [Fact]
        public void VersionCodeReadsAsMajorMinorPatch()
        {
            Assert.Equal("ver.1.0.7", BuildConfig.getVersionString(10007));
        }

        [Fact]
        public void DriveMaskAndUrlFileNamesAreRead()
        {
            // Bit n of the mask stands for letter A plus n: 0x10 is bit 4, E; 1 is bit 0, A; bit
            // 26 lies past Z and gives "?".
            Assert.Equal("E", Util.DriveMaskToLetter(0x10));
            Assert.Equal("A", Util.DriveMaskToLetter(1));
            Assert.Equal("?", Util.DriveMaskToLetter(1 << 26));
            Assert.Equal("fw.zip", Util.getFilenameFromUrl("http://127.0.0.1:8000/a/fw.zip?t=1"));
            // The query is dropped from the name, and a URL ending in a slash gives an empty
            // string.
            Assert.Equal("", Util.getFilenameFromUrl("http://127.0.0.1:8000/"));
        }

        /// <summary>
        /// Keeps only whole lines carrying "/LogTest:", so other tags and partial Write calls are
        /// ignored; the lock covers writes from several threads.
        /// </summary>
        private class Capture : TraceListener
        {
            public readonly List<string> Lines = new List<string>();

            public override void Write(string message)
            {
            }

            public override void WriteLine(string message)
            {
                lock (Lines)
                {
                    if (message.Contains("/LogTest:"))
                    {
                        Lines.Add(message);
                    }
                }
            }
        }

        private static List<string> logAll(Capture capture)
        {
            capture.Lines.Clear();
            // One message per level, so the returned list shows exactly which levels passed the
            // filter.
            Log.e("LogTest", "e");
            Log.w("LogTest", "w");
            Log.i("LogTest", "i");
            Log.d("LogTest", "d");
            Log.v("LogTest", "v");
            return new List<string>(capture.Lines);
        }

        [Fact]
        public void LogPrintsTheLevelsThatInitAllows()
        {
            Capture capture = new Capture();
            Trace.Listeners.Add(capture);
            try
            {
                // Trace: trace on at level 2 prints E, W and I; at level 0 only E.
                Log.Init(true, 2);
                Assert.Equal(new[] { "E/LogTest: e", "W/LogTest: w", "I/LogTest: i" }, logAll(capture));
                // Without trace only errors and warnings print, whatever the level.
                Log.Init(false, 4);
                Assert.Equal(new[] { "E/LogTest: e", "W/LogTest: w" }, logAll(capture));
                Log.Init(true, 0);
                Assert.Equal(new[] { "E/LogTest: e" }, logAll(capture));
            }
            finally
            {
                Trace.Listeners.Remove(capture);
                // Log's settings are static, so they are reset here even when an assert fails, and
                // the listener is removed so it stops collecting.
                Log.Init(false, 1);
            }
        }
    }
}
