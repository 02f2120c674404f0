/*
 * Drives the firmware transfer page through stages on background workers: a resumable download, an
 * MD5 and size check, then either zip extraction into a local temp folder followed by a copy to
 * the selected volume, or a direct copy of the downloaded file. Each stage's completion handler
 * starts the next one, and the shared isError and usbDetached flags decide whether an error dialog
 * appears instead. Removing the selected USB volume sets both flags and cancels running work.
 * After a successful copy the temp folder is deleted and the page switches to the completion page.
 */
using Ionic.Zip;
using RentaZo.Helpers;
using RentaZo.Models;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RentaZo.Pages
{
    /// <summary>
    /// DownloadPage.xaml 的互動邏輯
    /// </summary>
    public partial class DownloadPage : Page, IPage
    {
        public event MainWindow.ChangePage OnChangePage;
        public enum PAGE_STATE {
            STATE_DOWNLOAD,
            STATE_EXTRACT,
            STATE_MOVE
        }

        /// <summary>
        /// Workers chained through completion handlers: download, then check, then extract or move;
        /// only extractFile and FileMove report progress.
        /// </summary>
        private BackgroundWorker extractFile, FileMove, mDownloadWorker, mDownloadChecker;
        private ResumeDownloader mResumeDownloader;

        /// <summary>
        /// Progress bookkeeping shared by the workers and their ProgressChanged handlers: fileSize
        /// is the archive length used as the extraction maximum, extractedSizeTotal sums compressed
        /// sizes of finished entries, CurrentfileSize is the uncompressed size of the entry in
        /// progress, copySizeTotal is the copy maximum, and sendSize sums bytes of files already
        /// copied.
        /// </summary>
        private long fileSize, extractedSizeTotal, compressedSize, CurrentfileSize, copySizeTotal, sendSize;
        private string compressedFileName;

        private FwItem fwItem;
        private string volume;
        private bool mUpdate;

        /// <summary>
        /// isError is set by any stage or by a USB removal and is read by the next stage to choose
        /// between continuing and showing a dialog; usbDetached selects the USB dialog over the
        /// network one.
        /// </summary>
        private bool usbDetached = false, isError = false, downloadStarted = false;

        public DownloadPage() {
            InitializeComponent();

            versionString.Text = BuildConfig.getVersionString();

            Storage storage = App.getStorage();
            fwItem = storage.fwItem;
            volume = storage.volume;
            mUpdate = storage.update;

            extractFile = new BackgroundWorker();
            extractFile.WorkerSupportsCancellation = true;
            extractFile.DoWork += ExtractWork;
            extractFile.ProgressChanged += ExtractProgressChanged;
            extractFile.RunWorkerCompleted += ExtractCompleted;
            extractFile.WorkerReportsProgress = true;

            FileMove = new BackgroundWorker();
            FileMove.WorkerSupportsCancellation = true;
            FileMove.DoWork += new DoWorkEventHandler(MoveWork);
            FileMove.ProgressChanged += MoveProgressChanged;
            FileMove.RunWorkerCompleted += MoveCompleted;
            FileMove.WorkerReportsProgress = true;

            mDownloadWorker = new BackgroundWorker();
            mDownloadWorker.WorkerSupportsCancellation = true;
            mDownloadWorker.DoWork += ResumeDownloadWorker;

            mDownloadChecker = new BackgroundWorker();
            mDownloadChecker.WorkerSupportsCancellation = true;
            mDownloadChecker.DoWork += checkDownloadFile;

            // Subscribing on Loaded and unsubscribing on Unloaded ties the device-removal handler
            // to the page's time in the visual tree.
            Loaded += DownloadPage_Loaded;
            Unloaded += DownloadPage_Unloaded;
        }

        private void DownloadPage_Unloaded(object sender, RoutedEventArgs e) {
            RufusHelper.GetInstance().OnDeviceRemoved -= RufusHelper_OnDeviceRemoved;
        }

        private void DownloadPage_Loaded(object sender, RoutedEventArgs e) {
            RufusHelper.GetInstance().OnDeviceRemoved += RufusHelper_OnDeviceRemoved;
        }

        /// <summary>
        /// Any earlier downloader is cancelled before a new one is made, so a retry from the error
        /// dialog does not leave two running. Being async void, this handler returns to the worker
        /// at the first await while the download carries on; the next stage is started from
        /// OnCompleted.
        /// </summary>
        private async void ResumeDownloadWorker(object sender, DoWorkEventArgs e) {
            mResumeDownloader?.Cancel();
            mResumeDownloader = new ResumeDownloader();
            mResumeDownloader.OnStarted += ResumeDownloader_OnStarted;
            mResumeDownloader.OnProgressChanged += ResumeDownloader_OnProgressChanged;
            mResumeDownloader.OnCompleted += ResumeDownloader_OnCompleted;
            bool ret = await mResumeDownloader.StartDownloadSync(App.getStorage().fwItem);
            Log.i("ResumeDownloadWorker", "done. ret = " + ret);
        }

        /// <summary>
        /// The bar runs from 0 to 100 during download because the downloader reports percentages;
        /// contentLength is not used.
        /// </summary>
        private void ResumeDownloader_OnStarted(long contentLength) {
            onSetMaximum(100);
            onChangeState(PAGE_STATE.STATE_DOWNLOAD);
        }

        private void ResumeDownloader_OnProgressChanged(int percent) {
            onChangeProgress(percent);
        }

        /// <summary>
        /// The check worker runs whether or not an error came back; it is the one that shows the
        /// dialog when isError is set.
        /// </summary>
        private void ResumeDownloader_OnCompleted(string error) {
            if (!string.IsNullOrEmpty(error)) {
                isError = true;
            }

            mDownloadChecker.RunWorkerAsync();
        }

        private void RufusHelper_OnDeviceRemoved(string removedVolume) {
            // Only removal of the volume chosen for the transfer matters; other devices are
            // ignored. volume must be non-null.
            if (volume.Equals(removedVolume)) {
                isError = true;
                usbDetached = true;

                // Cancellation is requested for every stage since any one of them may be running;
                // whichever stage ends next sees the flags and shows the USB dialog.
                mResumeDownloader?.Cancel();
                extractFile.CancelAsync();
                FileMove.CancelAsync();
                mDownloadWorker.CancelAsync();
            }
        }

        public void requestDimming(bool isDimming) {
            this.Dispatcher.Invoke(() => {
                if (isDimming) {
                    dimming.Visibility = Visibility.Visible;
                }
                else {
                    dimming.Visibility = Visibility.Collapsed;
                }
            });
        }

        /// <summary>
        /// The download starts when the page first renders; a later render leaves it running.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext) {
            base.OnRender(drawingContext);
            if (!downloadStarted) {
                downloadStarted = true;
                startDownload();
            }
        }

        private void startDownload() {
            mDownloadWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Called from worker threads, so the text change and progress reset run on the UI thread;
        /// every stage starts its bar from zero.
        /// </summary>
        private void onChangeState(PAGE_STATE state) {
            this.Dispatcher.Invoke(() => {

                switch (state) {
                    case PAGE_STATE.STATE_DOWNLOAD:
                        processTitle.Text = LocalStringResource.GetInstance()["STR_TITLE_DL_DOWNLOAD"];
                        processText.Text = LocalStringResource.GetInstance()["STR_TEXT_DL_DOWNLOAD"];
                        break;
                    case PAGE_STATE.STATE_EXTRACT:
                        processTitle.Text = LocalStringResource.GetInstance()["STR_TITLE_DL_EXTRACT"];
                        processText.Text = LocalStringResource.GetInstance()["STR_TEXT_DL_EXTRACT"];
                        break;
                    case PAGE_STATE.STATE_MOVE:
                        processTitle.Text = LocalStringResource.GetInstance()["STR_TITLE_DL_COPY"];
                        processText.Text = LocalStringResource.GetInstance()["STR_TEXT_DL_COPY"];
                        break;
                }
                progress.Value = 0.0;
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Invoke is synchronous, so each report waits for the UI thread; a failure is only logged
        /// so a progress update cannot end the stage.
        /// </summary>
        private void onChangeProgress(long size) {
            try {
                this.Dispatcher.Invoke(() => {
                    progress.Value = size;
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
            catch (Exception ex) {
                Log.e("progress", ex.StackTrace);
            }
        }

        private void onSetMaximum(long size) {
            this.Dispatcher.Invoke(() => {
                progress.Maximum = size;
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// errorType 0 is the network dialog: Retry clears isError and restarts the download,
        /// Cancel returns to media selection. errorType 1 is the USB dialog whose single OK returns
        /// to media selection. Any other value builds nothing. The dialog is modal, so Invoke
        /// blocks the calling worker until it closes.
        /// </summary>
        private void showErrorDialog(int errorType, int errorCode) {
            this.Dispatcher.Invoke(() => {
                UserControls.DialogCancelOk dialog = new UserControls.DialogCancelOk();
                dialog.Owner = Window.GetWindow(this);
                dialog.onRequestDimming += new UserControls.DialogCancelOk.RequestDimming(this.requestDimming);
                if (errorType == 0) {
                    dialog.onButtonClick += delegate (bool confirm) {
                        if (confirm) {
                            isError = false;
                            startDownload();
                        }
                        else {
                            isError = false;
                            OnChangePage(PAGE_ID.SELECT_MEDIA);
                        }
                    };
                    dialog.setTitle(LocalStringResource.GetInstance()["STR_TITLE_PU_NETERROR"])
                        .setBlueText(LocalStringResource.GetInstance()["STR_TEXT_PU_ERRORCODE"].Replace("[Error code]", errorCode.ToString()))
                        .setText(LocalStringResource.GetInstance()["STR_TEXT_PU_NETERROR"])
                        .setButton1(LocalStringResource.GetInstance()["STR_BTN_CM_CANCEL"])
                        .setButton2(LocalStringResource.GetInstance()["STR_BTN_CM_RETRY"])
                        .ShowDialog();
                }
                else if (errorType == 1) {
                    dialog.onButtonClick += delegate (bool confirm) {
                        isError = false;
                        OnChangePage(PAGE_ID.SELECT_MEDIA);
                    };
                    dialog.setTitle(LocalStringResource.GetInstance()["STR_TITLE_PU_USBERROR"])
                        .setBlueText(LocalStringResource.GetInstance()["STR_TEXT_PU_ERRORCODE"].Replace("[Error code]", errorCode.ToString()))
                        .setText(LocalStringResource.GetInstance()["STR_TEXT_PU_USBERROR"])
                        .setButton2(LocalStringResource.GetInstance()["STR_BTN_CM_OK"])
                        .ShowDialog();
                }

            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Runs after each download attempt. An error from the download or a USB removal is
        /// reported first; otherwise the file's hash and length are compared with the firmware
        /// item.
        /// </summary>
        private void checkDownloadFile(object sender, DoWorkEventArgs e) {
            if (isError) {
                showErrorDialog(this.usbDetached ? 1 : 0, this.usbDetached ? Error.ERR_USB_DETACHED : Error.ERR_DOWNLOAD_FAILED);
                return;
            }

            // The local file name is the last path segment of the first URL with its query
            // removed; e.g. a segment a.zip?t=1 with query ?t=1 gives a.zip.
            string q = new Uri(fwItem.Urls[0]).Query;
            string[] split = fwItem.Urls[0].Split(new char[] { '/' });
            string filename = split[split.Length - 1];
            filename = q.Length > 0 ? filename.Replace(q, "") : filename;

            // The download is expected in a temp folder under the current working directory, where
            // extraction and copying also read from.
            string path = Path.GetFullPath(Path.Combine(Directory.GetCurrentDirectory(), "temp", filename));
            // calculate md5

            string actualMd5 = "";
            // The hash is lowercase hex without dashes and the comparison is case-sensitive, so
            // fwItem.Md5 must be in that form to match.
            using (var md5 = MD5.Create()) {
                using (var stream = File.OpenRead(path)) {
                    actualMd5 = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLower();
                }
            }
            FileInfo fi = new FileInfo(path);

            // MD5 is checked before size. Either mismatch shows the retryable dialog, which clears
            // isError when the user answers.
            if (fwItem.Md5 != actualMd5) {
                isError = true;
                showErrorDialog(0, Error.ERR_DOWNLOAD_INVALID_MD5);
            }
            else if (fi.Length != fwItem.Actual_content_size) {
                isError = true;
                showErrorDialog(0, Error.ERR_DOWNLOAD_INVALID_SIZE);
            }
            else {
                // The copy flag picks the path: a file to copy goes to the volume as is, otherwise
                // the archive is extracted first and the move stage copies its contents.
                if (!isError) {
                    if (fwItem.Copy) {
                        FileMove.RunWorkerAsync();
                    }
                    else {
                        extractFile.RunWorkerAsync();
                    }
                }
            }
        }

        /// <summary>
        /// An extraction error shows the USB-style dialog with the extract error code; otherwise
        /// the move stage copies the extracted files.
        /// </summary>
        private void ExtractCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if (isError) {
                showErrorDialog(1, Error.ERR_EXTRACT_FAILED);
            }
            else {
                FileMove.RunWorkerAsync();
            }
        }

        private void ExtractProgressChanged(object sender, ProgressChangedEventArgs e) {
            // UserState holds the bytes done of the current entry, as a long. That progress is
            // scaled to its compressed size and added to the entries already finished. Example:
            // 4,000 of 8,000 bytes, compressed size 2,000, and 10,000 done before gives 11,000.
            // The clamp keeps the value within Maximum.
            long progressSize = (long)(((double)(long)e.UserState / CurrentfileSize) * compressedSize) + extractedSizeTotal;
            if (progressSize > fileSize) {
                progressSize = fileSize;
            }
            onChangeProgress(progressSize);
        }

        /// <summary>
        /// Extracts each archive entry into the temp folder, overwriting existing files. The bar's
        /// maximum is the archive length and progress counts compressed bytes, so a full extraction
        /// ends near that maximum.
        /// </summary>
        private void ExtractWork(object sender, DoWorkEventArgs e) {
            try {
                onChangeState(PAGE_STATE.STATE_EXTRACT);
                string q = new Uri(fwItem.Urls[0]).Query;
                string[] split = fwItem.Urls[0].Split(new char[] { '/' });
                string filename = split[split.Length - 1];
                filename = q.Length > 0 ? filename.Replace(q, "") : filename;
                string path = Path.GetFullPath(Path.Combine(Directory.GetCurrentDirectory(), "temp", filename));
                string saveFolder = Path.GetFullPath(Path.Combine(Directory.GetCurrentDirectory(), "temp"));
                FileInfo fi = new FileInfo(path);
                fileSize = fi.Length;
                onSetMaximum(fileSize);
                // Specify the callback delegate that provides realtime progress on the zip extraction


                string baseFolder = saveFolder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? saveFolder : saveFolder + Path.DirectorySeparatorChar;
                using (ZipFile zip = ZipFile.Read(path)) {
                    extractedSizeTotal = 0;
                    // Attached once for the whole archive; it fires during each entry's Extract
                    // call.
                    zip.ExtractProgress += ZipExtractProgress;
                    foreach (ZipEntry entry in zip) {
                        compressedFileName = entry.FileName;
                        compressedSize = entry.CompressedSize;
                        string entryPath = Path.GetFullPath(Path.Combine(saveFolder, entry.FileName));
                        // Each entry's full target path must start with the temp folder plus a
                        // separator; an entry such as ../x lands outside and raises
                        // InvalidDataException, which the catch turns into isError.
                        if (!entryPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase)) {
                            throw new InvalidDataException("Zip entry path is outside the extraction folder: " + entry.FileName);
                        }
                        entry.Extract(saveFolder, ExtractExistingFileAction.OverwriteSilently);
                        // Added only after the entry finishes, so ExtractProgressChanged puts the
                        // current entry's partial progress on top of the finished ones.
                        extractedSizeTotal += compressedSize;
                    }
                }
            }
            catch (Exception ex) {
                // Any failure, including a rejected entry path, is logged and flagged;
                // ExtractCompleted then shows the error.
                Log.e("extract", ex.ToString());
                isError = true;
            }
        }

        private void ZipExtractProgress(object sender, ExtractProgressEventArgs e) {
            // Events without a byte total are skipped, which also keeps CurrentfileSize nonzero
            // for the division in ExtractProgressChanged; the bytes done travel as a boxed long in
            // UserState.
            if (e.TotalBytesToTransfer > 0) {
                CurrentfileSize = e.TotalBytesToTransfer;
                extractFile.ReportProgress(0, e.BytesTransferred);
            }
        }

        /// <summary>
        /// A copy error shows the USB-style dialog; otherwise Delete removes the temp folder and
        /// moves to the complete page.
        /// </summary>
        private void MoveCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if (isError) {
                showErrorDialog(1, Error.ERR_COPY_FAILED);
            }
            else {
                Delete();
            }
        }

        private void MoveProgressChanged(object sender, ProgressChangedEventArgs e) {
            // Bytes done in the current file plus those of files already copied, clamped to the
            // maximum; e.g. 3 MB into a file after 10 MB of earlier files gives 13 MB.
            long progressSize = (long)e.UserState + sendSize;
            if (progressSize > copySizeTotal) {
                progressSize = copySizeTotal;
            }
            onChangeProgress(progressSize);
        }

        /// <summary>
        /// Regex evaluators for the firmware's text files: date stamps and version suffixes get the
        /// current local time as yyyyMMddHHmm, and the erase settings are set to on.
        /// </summary>
        private string changeDate(Match matchExpression) {
            return "date:" + DateTime.Now.ToString("yyyyMMddHHmm");
        }
        private string changeVersion(Match matchExpression) {
            return "_" + DateTime.Now.ToString("yyyyMMddHHmm");
        }
        private string changeErase(Match matchExpression) {
            return "erase:Yes";
        }
        private string changeEraseFlash(Match matchExpression) {
            return "erase_flash         = 1";
        }

        private void MoveWork(object sender, DoWorkEventArgs e) {
            try {
                onChangeState(PAGE_STATE.STATE_MOVE);
                // The target is the volume, a colon, a separator and Target_path; e.g. volume E
                // and path fw give E:\fw.
                string targetPath = volume + Path.VolumeSeparatorChar + Path.DirectorySeparatorChar + fwItem.Target_path;
                Directory.CreateDirectory(targetPath);
                // A file marked for copying is written straight to the volume under its own name
                // in 1 MiB chunks, reporting the bytes written so far after each chunk.
                if (fwItem.Copy) {
                    string q = new Uri(fwItem.Urls[0]).Query;
                    string[] split = fwItem.Urls[0].Split(new char[] { '/' });
                    string filename = split[split.Length - 1];
                    filename = q.Length > 0 ? filename.Replace(q, "") : filename;
                    string path = Path.GetFullPath(Path.Combine(Directory.GetCurrentDirectory(), "temp", filename));
                    FileInfo fi = new FileInfo(path);
                    copySizeTotal = fi.Length;
                    onSetMaximum(copySizeTotal);
                    string copypath = Path.Combine(targetPath, fi.Name);

                    long BufferSize = 1048576;
                    long sendByte = 0, fileSize = fi.Length;
                    byte[] Buffer = new byte[BufferSize];

                    using (FileStream fsread = new FileStream(fi.FullName, FileMode.Open))
                    using (FileStream fswrite = new FileStream(copypath, FileMode.Create)) {
                        while (sendByte < fileSize) {
                            int len = fsread.Read(Buffer, 0, Buffer.Length);
                            sendByte += len;
                            fswrite.Write(Buffer, 0, len);
                            FileMove.ReportProgress(0, sendByte);
                        }
                        fswrite.Flush();
                        fswrite.Close();
                        fsread.Close();
                    }
                }
                else {
                    // Otherwise the extracted folder named by Source_path is patched and then
                    // copied.
                    string path = Path.GetFullPath(Path.Combine(Directory.GetCurrentDirectory(), "temp", fwItem.Source_path));
                    // In meta.dat every date: stamp is replaced with the current time, and when
                    // the update flag is off every erase: value becomes Yes.
                    if (File.Exists(Path.Combine(path, "meta.dat"))) {
                        string data = File.ReadAllText(Path.Combine(path, "meta.dat"));
                        data = Regex.Replace(data, @"date:[0-9]+", new MatchEvaluator(changeDate));
                        if (!mUpdate) {
                            data = Regex.Replace(data, @"erase:[a-zA-Z]+", new MatchEvaluator(changeErase));
                        }
                        using (StreamWriter outputFile = new StreamWriter(Path.Combine(path, "meta.dat"), false)) {
                            outputFile.Write(data);
                        }
                    }
                    FileInfo fileInfo = new FileInfo(Path.Combine(path, "MGS03-upgrade.dat"));
                    // MGS03-upgrade.dat is patched only when it exists, is under 2 KiB and its
                    // first line contains [common]: each underscore followed by eight digits
                    // becomes an underscore and the twelve-digit current time, and with the update
                    // flag off erase_flash becomes 1.
                    if (fileInfo.Exists && fileInfo.Length < (2 * 1024)) {
                        StreamReader streamReader = fileInfo.OpenText();
                        string text = streamReader.ReadLine();
                        streamReader.Close();
                        // An empty file gives a null first line, so this call throws and the catch
                        // reports a copy error.
                        if (text.Contains("[common]")) {
                            string data = File.ReadAllText(Path.Combine(path, "MGS03-upgrade.dat"));
                            data = Regex.Replace(data, @"_[0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9]", new MatchEvaluator(changeVersion));
                            if (!mUpdate) {
                                data = Regex.Replace(data, @"erase_flash\s+=\s[0-1]", new MatchEvaluator(changeEraseFlash));
                            }
                            using (StreamWriter outputFile = new StreamWriter(Path.Combine(path, "MGS03-upgrade.dat"), false)) {
                                outputFile.Write(data);
                            }
                        }
                    }

                    DirectoryInfo dirInfo = new DirectoryInfo(path);
                    foreach (FileInfo file in dirInfo.GetFiles("*", SearchOption.AllDirectories)) {
                        // copySizeTotal, the bar's maximum, is the total size of all files under
                        // the folder, subfolders included.
                        copySizeTotal += file.Length;
                    }
                    FileInfo[] files = dirInfo.GetFiles();
                    onSetMaximum(copySizeTotal);
                    // Each file directly in the folder is copied to the target under the same name
                    // in 1 MiB chunks, replacing any existing file.
                    foreach (FileInfo file in files) {
                        string copypath = Path.Combine(targetPath, file.Name);

                        long BufferSize = 1048576;
                        long sendByte = 0, fileSize = file.Length;
                        byte[] Buffer = new byte[BufferSize];

                        using (FileStream fsread = new FileStream(file.FullName, FileMode.Open))
                        using (FileStream fswrite = new FileStream(copypath, FileMode.Create)) {
                            while (sendByte < fileSize) {
                                int len = fsread.Read(Buffer, 0, Buffer.Length);
                                sendByte += len;
                                fswrite.Write(Buffer, 0, len);
                                FileMove.ReportProgress(0, sendByte);
                            }
                            fswrite.Flush();
                            fswrite.Close();
                            fsread.Close();
                        }

                        // Advanced after each file so the next file's progress adds on top in
                        // MoveProgressChanged.
                        sendSize += fileSize;
                    }
                }
            }
            catch (Exception ex) {
                // Any failure is logged and flagged; MoveCompleted then shows the copy error
                // dialog.
                Log.e("copy", ex.ToString());
                isError = true;
            }
        }

        /// <summary>
        /// Only with no error set, the whole temp folder, download included, is deleted and the
        /// page switches to the complete page on the UI thread; with an error nothing happens.
        /// </summary>
        private void Delete() {
            if (!isError) {
                string path = Path.GetFullPath(Path.Combine(Directory.GetCurrentDirectory(), "temp"));
                if (Directory.Exists(path)) {
                    Directory.Delete(path, true);
                }
                this.Dispatcher.Invoke(() => {
                    OnChangePage(PAGE_ID.COMPLETE);
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }
    }
}
