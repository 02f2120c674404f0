/*
 * Downloads one firmware file into a temp folder, trying each mirror URL in turn and resuming from
 * the bytes already on disk when it moves to the next mirror. StartDownloadSync resets the folder,
 * orders the URLs and starts a background task that polls byte counts into OnProgressChanged. It
 * then loops TryDownload over GetNextUrl until a try succeeds or the last URL has been tried.
 * TryDownload appends to the partial file using an HTTP Range request and abandons a mirror whose
 * speed falls below the configured minimum, except on the last URL. Cancel sets a flag read by
 * both loops and cancels the shared token that stops the progress task.
 */
using RentaZo.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace RentaZo.Helpers
{
    public class ResumeDownloader
    {
        public delegate void ProgressChanged(int percent);
        public delegate void Started(long contentLength);
        public delegate void Completed(string error);

        //
        // 動作概要：
        // 1.downloadItem.Urlsに入っているURLを順にダウンロードを実行
        // 2.失敗した場合、ダウンロード完了しているbyte数を取得し、Rangeヘッダでそのbyteからのファイルをリクエスト
        // 3.1,2をダウンロードが成功、もしくはURLリストが全て叩かれるまで繰り返す
        //

        private FwItem mFirmware;

        //ダウンロードの途中結果を表すクラス
        private DownloadItem mDownloadItem;

        /// <summary>
        /// Counts calls to GetNextUrl; taken modulo the URL count, it walks the sorted list from
        /// the first entry.
        /// </summary>
        private int mNextUrlIndex;
        private List<string> mSortedUrls;

        /// <summary>
        /// Set only by Cancel and never reset; checked before each URL attempt and before each
        /// read.
        /// </summary>
        private bool mCancelRequested;

        public event Started OnStarted;
        public event ProgressChanged OnProgressChanged;
        public event Completed OnCompleted;

        // HTTPリクエストの接続タイムアウト
        private static readonly int HTTP_CONNECTION_TIMEOUT_MS = 3000;

        // ダウンロード処理の際のバッファサイズ
        private static readonly int DOWNLOAD_BUFFER_SIZE = 16384;

        // サーバアクセス速度をチェックする周期
        private static readonly int SPEED_MONITORING_TIMEOUT_MS = 5000;

        // サーバアクセス速度(最低で保障する値、Bytes/s)
        private static readonly double MINIMUM_ALLOWED_SPEED = 2 * 1024 * 1024;

        // 進捗表示の描画時間
        private static readonly int PROGRESS_TIME_MS = 100;

        // サーバアクセス速度をチェックする周期を json から取る場合に使う (一時変数)
        private int mSpeedMonitoringTimeoutMs = SPEED_MONITORING_TIMEOUT_MS;

        // サーバアクセス速度(最低で保障する値、Bytes/s)を json から取る場合に使う (一時変数)
        private double mMinimumAllowedSpeed = MINIMUM_ALLOWED_SPEED;

        // キャンセルトークン
        private CancellationTokenSource mCancellationTokenSource = new CancellationTokenSource();

        // 実行時間
        private Runtime mRuntime = new Runtime();


        /// <summary>
        /// Reads config.downloader from the local file only. If a key is missing or cannot be cast,
        /// the cast throws and the default stays, but a value assigned before the failing key keeps
        /// its loaded value.
        /// </summary>
        public ResumeDownloader()
        {
            JObject json = Config.getInstance.getObject("config");
            try
            {
                mSpeedMonitoringTimeoutMs = (int)json?["downloader"]?["speed_monitoring_timeout_ms"];
                mMinimumAllowedSpeed = (double)json?["downloader"]?["minimum_allowed_speed"];
            }
            catch(Exception)
            {
                Log.e("Download", "Use default downloader configurations.");
            }
            Log.i("Download", string.Format("speed_monitoring_timeout_ms: {0}", mSpeedMonitoringTimeoutMs));
            Log.i("Download", string.Format("minimum_allowed_speed: {0}", mMinimumAllowedSpeed));
    }

        public async Task<bool> StartDownloadSync(FwItem fwItem)
        {
            mFirmware = fwItem;

            //再開ダウンロードに必要な情報をセットしておく
            var downloadItem = new DownloadItem();
            // The range covers the whole file, 0 to size minus 1; a size of 1,000 gives End 999.
            downloadItem.Range = new Range
            {
                Start = 0,
                End = mFirmware.Actual_content_size - 1
            };
            mDownloadItem = downloadItem;
            mSortedUrls = BuildSortedUrls(mFirmware.Urls);

            PrepareStart();

            // Reports the total byte size from the firmware item, not from any server response.
            OnStarted(mFirmware.Actual_content_size);

            //進捗
            StartMonitorTask();

            // 処理完了時間計測開始
            mRuntime.Start();

            // Starts false, so a cancel before the first attempt reports failure.
            bool isDownloadSucceeded = false;
            bool isLastUrl = false;

            do
            {
                if (mCancelRequested)
                {
                    //ユキャンセル押されたら、ダウンロード停止
                    break;
                }

                // 次にトライ対象とするURLを取得
                string url = "";
                isLastUrl = GetNextUrl(ref url);

                // ダウンロードを実行する
                isDownloadSucceeded = await TryDownload(url, isLastUrl);
            } while (!isDownloadSucceeded && !isLastUrl);

            // The progress task ends by itself at 100 %; a run that ends below it stops the task here.
            if (!isDownloadSucceeded)
            {
                mCancellationTokenSource.Cancel();
            }

            // An empty string means success, and "failed" means no tried URL completed the file or
            // the run was cancelled.
            OnCompleted(isDownloadSucceeded ? "" : "failed");

            // 処理完了時間計測終了
            mRuntime.Stop(true);

            return isDownloadSucceeded;
        }

        /// <summary>
        /// 進捗を表示するタスクを開始する
        /// </summary>
        /// <returns></returns>
        private Task StartMonitorTask()
        {
            //キャンセルトークンを取得
            CancellationToken cancelToken = mCancellationTokenSource.Token;

            //割合計算のための分母
            double content_size = Convert.ToDouble(mFirmware.Actual_content_size);

            //タスクを作成
            Task task = Task.Factory.StartNew(() =>
            {
                // ダウンロード完了までループ
                int percentage = 0;
                // Runs until the percentage reaches 100 or the token is cancelled, as a failed run does.
                while (percentage < 100)
                {
                    // Polls every 100 ms rather than being driven by the reading loop.
                    Thread.Sleep(PROGRESS_TIME_MS);
                    if (cancelToken.IsCancellationRequested)
                    {
                        // キャンセルされたら終了
                        break;
                    }

                    // 進捗は同期通信のスレッドで変更
                    percentage = (int)(Convert.ToDouble(mDownloadItem.TotalReadBytes + mDownloadItem.StartPosition) / content_size * 100);
                    // Computes TotalReadBytes plus StartPosition over Actual_content_size, times
                    // 100, truncated: with 1,000,000 bytes, StartPosition 400,000 and 100,000
                    // read, it reports 50.
                    OnProgressChanged(percentage);
                }
            }, cancelToken);

            //キャンセルされる際に実行される処理
            cancelToken.Register(() =>
            {
                Log.v("download", "Task cancelled.");
            });

            return task;
        }

        public void Cancel()
        {
            // The flag stops the read loop and the URL loop, so no further URL is tried; the token
            // stops the progress task.
            mCancelRequested = true;
            mCancellationTokenSource.Cancel();
        }

        private string mFilename;
        private string mTargetFolder;
        private string mTargetFilename;

        /// <summary>
        /// ダウンロード開始前の準備処理
        /// </summary>
        private void PrepareStart()
        {
            //ファイル情報を取得
            string url = mFirmware.Urls[0];
            // The file name comes from the first URL as listed in the firmware item, not from the
            // sorted order, so every mirror writes to the same file.
            mFilename = Util.getFilenameFromUrl(url);
            // The temp folder under the current directory is deleted and recreated on every run,
            // so a partial file can only be resumed by a later URL within the same
            // StartDownloadSync call.
            mTargetFolder = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "temp"));
            mTargetFilename = System.IO.Path.GetFullPath(System.IO.Path.Combine(mTargetFolder, mFilename ?? ""));

            if (System.IO.Directory.Exists(mTargetFolder))
            {
                System.IO.Directory.Delete(mTargetFolder, true);
            }
            System.IO.Directory.CreateDirectory(mTargetFolder);
        }

        /// <summary>
        /// ダウンロードを試みる。ここでダウンロードを行う
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="IsLastUrl">最後のURLならばtrue、そうでなければfalse</param>
        /// <returns></returns>
        private async Task<bool> TryDownload(string url, bool IsLastUrl = true)
        {
            //計測スタート
            mDownloadItem.Mark();

            //ダウンロード先のファイルを作る
            FileStream outfile;
            long iExistLen = Util.GetFileSize(mTargetFilename);
            // A file longer than the expected size is not resumed but overwritten from byte 0; a
            // size in range is resumed by appending.
            if (iExistLen > 0 && iExistLen <= mFirmware.Actual_content_size)
            {
                mDownloadItem.StartPosition = iExistLen;
                outfile = new FileStream(mTargetFilename, FileMode.Append,
                    FileAccess.Write, FileShare.ReadWrite);

                // A file already at full size counts as success without any request.
                if (iExistLen == mFirmware.Actual_content_size)
                {
                    Log.i("Download", "Already downloaded !");
                    outfile.Close();
                    return true;
                }
            }
            else
            {
                iExistLen = 0;
                outfile = new FileStream(mTargetFilename, FileMode.Create,
                    FileAccess.Write, FileShare.ReadWrite);
            }

            Log.d("iExistLen", string.Format("{0}", iExistLen));

            //設定から速度監視周期を取得
            double timeoutLimit = mSpeedMonitoringTimeoutMs;
            // With the 5000 ms default, the first speed check happens once 5000 ms have elapsed.
            double elapsedMs = 0;
            double downloadSpeed = 0;

            try
            {
                //http接続を開始する
                HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                // The 3000 ms limit applies to getting the response; the lines below also apply it
                // to each read and write of the response stream.
                if (HTTP_CONNECTION_TIMEOUT_MS > 0)
                {
                    webRequest.Timeout = HTTP_CONNECTION_TIMEOUT_MS;
                }

                // Asks for bytes from iExistLen to the end.
                webRequest.AddRange(iExistLen);
                // A failed connection or an error status throws here and is caught below, so the
                // attempt returns whatever IsDownloadDone reports.
                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                using (var resStream = webResponse.GetResponseStream())
                {
                    // A mirror that ignores the range sends the whole file, so it is written from the start.
                    if (iExistLen > 0 && webResponse.StatusCode != HttpStatusCode.PartialContent)
                    {
                        outfile.Close();
                        outfile = new FileStream(mTargetFilename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                        // Without a partial response the offset is dropped, so progress counts
                        // from zero again.
                        mDownloadItem.StartPosition = 0;
                    }

                    if (HTTP_CONNECTION_TIMEOUT_MS > 0)
                    {
                        resStream.ReadTimeout = HTTP_CONNECTION_TIMEOUT_MS;
                        resStream.WriteTimeout = HTTP_CONNECTION_TIMEOUT_MS;
                    }

                    byte[] resBytes = new byte[DOWNLOAD_BUFFER_SIZE];
                    int resSize;
                    // Each pass writes up to 16,384 bytes; a cancel request ends the loop after
                    // the current block.
                    while (!mCancelRequested && (resSize = resStream.Read(resBytes, 0, resBytes.Length)) > 0)
                    {
                        //読み出したデータをファイルに書き出す
                        outfile.Write(resBytes, 0, resSize);

                        //ダウンロードの取得量を記録
                        mDownloadItem.UpdateReceivedBytes(resSize);

                        //
                        // ダウンロード結果のチェック
                        //

                        //総ダウンロード時間
                        elapsedMs = mDownloadItem.GetElapsedTime();

                        //ダウンロード速度
                        downloadSpeed = CalculateDownloadSpeed(elapsedMs);

                        //監視周期ごとに速度をチェックする
                        if (timeoutLimit <= elapsedMs)
                        {
                            //コンソールに把握できるよう途中結果を標準出力する
                            PrintStatus(downloadSpeed);

                            //time out用の速度計算
                            timeoutLimit = elapsedMs + mSpeedMonitoringTimeoutMs;

                            //ダウンロード速度が遅すぎ、最後のURLじゃなかったら、
                            //ダウンロードを途中でやめて、次のURLにトライする
                            if (downloadSpeed < mMinimumAllowedSpeed && !IsLastUrl)
                            {
                                // Speed is TotalReadBytes divided by GetElapsedTime in seconds.
                                // For example, 8,388,608 bytes after 5,000 ms is 1,677,721.6 bytes
                                // per second, under the 2,097,152 default, so a mirror that is not
                                // last is abandoned and the next URL resumes from the bytes
                                // already written.
                                Log.w("Download", "Download speed is too slow !!!");
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Timeouts and network errors only log a warning; the partial file stays for the
                // next URL to resume.
                Log.w("Download", e.StackTrace);
            }
            finally
            {
                if (outfile != null)
                {
                    outfile.Close();
                }
            }

            PrintStatus(downloadSpeed);

            // Success is decided by IsDownloadDone, not by the loop ending, so a slow-mirror break
            // or a caught error returns false unless that check passes.
            return mDownloadItem.IsDownloadDone();

        }

        /// <summary>
        /// 速度を描画する
        /// </summary>
        /// <param name="speedBytesPerSec"></param>
        private void PrintStatus(double speedBytesPerSec)
        {
            // Bytes per second become MB/s by dividing by 1024 twice, so 2,097,152 prints as "
            // 2.00 MB/s".
            string outStr = string.Format("{0,5:N2} MB/s", speedBytesPerSec / 1024 / 1024);
            Log.d("Download", "[" + DateTime.Now.ToLocalTime().ToString("yyyy/MM/dd-HH:mm:ss") + "] " + string.Format(
                "TotalReadBytes: {0, 13:N0}, Speed: {1}", mDownloadItem.TotalReadBytes, outStr));
        }

        /// <summary>
        /// ダウンロードの速度を計算する
        /// </summary>
        /// <param name="elapsedTimeMs">経過時間(ミリ秒)</param>
        /// <returns>速度(bytes/秒)</returns>
        private double CalculateDownloadSpeed(double elapsedTimeMs)
        {
            // An elapsed time of 0 gives an infinite or NaN speed; the speed test only runs once
            // elapsed time reaches the monitoring period.
            return Convert.ToDouble(mDownloadItem.TotalReadBytes) / (elapsedTimeMs / 1000);
        }

        /// <summary>
        /// アマゾン以外のURLを優先したURLリストを返す
        /// </summary>
        /// <param name="urls"></param>
        /// <returns></returns>
        private static List<string> BuildSortedUrls(List<string> urls)
        {
            var result = new List<string>();
            string amazon = null;
            foreach (var url in urls)
            {
                // A URL containing the Amazon host string is held back and appended after all the
                // other URLs, so it is tried last.
                if (url.Contains("amazonaws.com"))
                {
                    amazon = url;
                }
                else
                {
                    result.Add(url);
                }
            }

            if (!string.IsNullOrEmpty(amazon))
            {
                result.Add(amazon);
            }

            Log.d("Sorted URLs", string.Join(", ", result.ToArray()));

            return result;
        }

        /// <summary>
        /// 次にトライするURLを取得する。１回しか参照されないリストを作るので、文字列だけをイテレートする
        /// </summary>
        /// <param name="outUrl">次にトライするURL</param>
        /// <returns>次にトライするURLが最後のURLならtrue、そうでなければfalse</returns>
        private bool GetNextUrl(ref string outUrl)
        {
            //URLリストを取得
            List<string> urls = mSortedUrls;

            //現在のトライ対象のインデックスを取得
            int currentUrlIndex = mNextUrlIndex++ % urls.Count;

            //次に試行するURLのインデックスが最後のインデックスならtrue、そうでなければfalse
            bool isLastUrl = (currentUrlIndex == urls.Count - 1);

            //URLリストから次にトライするURLを取得
            outUrl = urls[currentUrlIndex];

            Log.d("Next url", outUrl);

            // With three URLs the calls yield indices 0, 1 and 2, returning true only for index 2;
            // a single URL is the last one on the first call.
            return isLastUrl;
        }

    }
}
