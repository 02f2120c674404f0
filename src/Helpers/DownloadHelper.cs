/*
 * Downloads a file on a BackgroundWorker thread into a freshly emptied folder and reports start,
 * percentage progress and completion through events. start checks its arguments, stores them and
 * runs the worker. The worker streams the first URL to a file named after it, while a
 * ProgressMessageHandler forwards receive progress, and cancel stops the copy through the shared
 * token.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Handlers;
using System.Threading;

namespace RentaZo.Helpers
{
    public class DownloadHelper
    {
        public delegate void ProgressChanged(int percent);
        public delegate void Started(long contentLength);
        public delegate void Completed(string error);

        private BackgroundWorker mWorker;
        private List<string> urls;
        private string targetFolder;
        private CancellationTokenSource mCancellationTokenSource;

        public event Started OnStarted;
        public event ProgressChanged OnProgressChanged;
        public event Completed OnCompleted;


        public DownloadHelper()
        {
            mWorker = new BackgroundWorker();
            mWorker.WorkerSupportsCancellation = true;
            mWorker.DoWork += new DoWorkEventHandler(worker_DoWork);
        }

        public void start(List<string> urls, string targetFolder)
        {
            // A null or empty list, or a blank folder, only logs and returns, so no event is
            // raised.
            if (urls == null || urls.Count == 0 || string.IsNullOrEmpty(targetFolder) || string.IsNullOrWhiteSpace(targetFolder))
            {
                Log.i("DownloadHelper", "start! invalid parameters");
                return;
            }

            this.urls = urls;
            this.targetFolder = targetFolder;
            // A new token source is made for each run; worker_DoWork reads it and cancel cancels
            // it.
            mCancellationTokenSource = new CancellationTokenSource();

            mWorker.RunWorkerAsync();
        }

        public void cancel()
        {
            mWorker.CancelAsync();
            mCancellationTokenSource?.Cancel();
        }

        private async void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (System.IO.Directory.Exists(targetFolder))
                {
                    // Anything already in the target folder is deleted recursively before the
                    // download.
                    System.IO.Directory.Delete(targetFolder, true);
                }
                System.IO.Directory.CreateDirectory(targetFolder);

                string url = urls[0];
                string localpath = System.IO.Path.GetFullPath(System.IO.Path.Combine(targetFolder, Util.getFilenameFromUrl(url)));

                ProgressMessageHandler pm = new ProgressMessageHandler(new HttpClientHandler());
                pm.HttpReceiveProgress += ProgressMessageHandler_HttpReceiveProgress;

                using (var client = new HttpClient(pm))
                using (var filestream = new System.IO.FileStream(localpath, System.IO.FileMode.Create))
                {
                    // Reports 0 as the content length; real progress arrives only through
                    // OnProgressChanged.
                    OnStarted(0);

                    // Copies in 81920-byte chunks. Cancellation makes the copy throw, which lands
                    // in the catch below and is reported as an error message.
                    await (await client.GetStreamAsync(url)).CopyToAsync(filestream, 81920, mCancellationTokenSource.Token);
                }
                OnCompleted(null);
            }
            catch (System.Exception ex)
            {
                Log.e("DownloadHelper", ex.ToString());
                OnCompleted(ex.Message);
            }
        }

        private void ProgressMessageHandler_HttpReceiveProgress(object sender, HttpProgressEventArgs e)
        {
            OnProgressChanged(e.ProgressPercentage);
        }
    }
}
