/*
 * Tracks one byte range of a firmware download: its inclusive bounds, how many bytes have arrived,
 * liveness flags and timing, plus the callbacks and task that callers attach. UpdateReceivedBytes
 * adds to the count and stamps the time, Mark resets the count and start time, and IsDownloadDone
 * compares the processed total against the range size.
 */
using RentaZo.Helpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RentaZo.Models {
    public class Range {
        public long Start { get; set; }
        public long End { get; set; }
        /// <summary>
        /// Both ends are inclusive, so Start 0 and End 1,023 give a size of 1,024 bytes.
        /// </summary>
        public long Size() { 
            return End - Start + 1; 
        }

        public override string ToString() {
            return "Range{" +
                "Start: " + Start +
                ", End: " + End +
                "}";
        }
    }

    public class DownloadItem {

        public int Index { get; set; }
        public int FailureCount { get; set; }
        public Range Range { get; set; }     // 檔案的完整範圍
        public long StartPosition { get; set; }      // 已經處理完畢的index。任務開始時不為0代表此TASK進行過了，是續傳功能所紀錄的
        public long TotalReadBytes { get; set; }     // 實際上完成的個數
        public bool ALive { get; set; }      // 上一次更新的時候有活躍
        public int NotALiveCount { get; set; }      // 不活躍的次數
        public Task Task { get; set; }       // TASK資料
        public string TargetFolder { get; set; }     // 目標檔案路徑
        public string TargetFilename { get; set; }       // 檔案名稱
        public Models.FwItem Firmware { get; set; }
        public DateTime StartTime { get; set; }      // 剩餘時間計算
        public DateTime LastUpdateTime { get; set; }     // 剩餘時間計算
        public object PrivateContext { get; set; }   // 私有類別，給內部呼叫類別用的

        // 通知檢查下載狀況callback
        public Download DownloadCallback { get; set; }

        // 取消callback
        public Cancel CancelCallback { get; set; }

        public delegate void Download(DownloadItem item);

        public delegate void Cancel(DownloadItem item);

        /// <summary>
        /// 取得下一個要連線的URL
        /// </summary>
        /// <returns></returns>
        public string GetNextUrl() {
            // Seeded from the current Unix milliseconds cast to int, then one of the firmware's
            // URLs is picked uniformly; with an empty Urls list Next(0) returns 0 and the index
            // access throws.
            Random random = new Random((int)DateTimeOffset.Now.ToUnixTimeMilliseconds());
            List<string> urls = Firmware.Urls;
            int upperBound = urls.Count;
            string url = urls[random.Next(upperBound)];

            Log.d("GetNextUrl", url);

            return url;
        }
            
        /// <summary>
        /// 進度通知
        /// </summary>
        /// <param name="readBytes"></param>
        public void UpdateReceivedBytes(int readBytes) {
            TotalReadBytes += readBytes;
            // Sometimes the received byte size will be zero and no error occured
            ALive = true;
            // This timestamp is the end point GetElapsedTime measures from StartTime.
            LastUpdateTime = DateTime.Now;
        }

        /// <summary>
        /// Elapsed time of downloading
        /// This value will be update at UpdateReceivedBytes method call
        /// </summary>
        /// <returns></returns>
        public double GetElapsedTime() {
            // Milliseconds from the StartTime set by Mark to the time of the most recent progress
            // call.
            return (this.LastUpdateTime - this.StartTime).TotalMilliseconds;
        }

        /// <summary>
        /// 標記起始，在自動恢復時需要重新歸零
        /// </summary>
        public void Mark() {
            StartTime = DateTime.Now;
            // StartPosition is cleared along with the count, so a resumed offset is dropped and
            // progress restarts from the range start.
            StartPosition = 0;
            TotalReadBytes = 0;
        }

        /// <summary>
        /// 是否下載完畢
        /// </summary>
        /// <returns></returns>
        public bool IsDownloadDone() {
            // Done when resumed offset plus bytes read reaches the inclusive range size; e.g.
            // range 0 to 999 (size 1,000) with StartPosition 400 and 600 bytes read gives 1,000,
            // which counts as done. Range must be set.
            return ((StartPosition + TotalReadBytes) >= Range.Size());
        }

        public override string ToString() {
            return "DownloadItem{" +
                "Index: " + Index +
                ", Range: " + Range +
                ", FailureCount: " + FailureCount +
                ", StartPosition: " + StartPosition +
                ", TotalReadBytes: " + TotalReadBytes +
                ", ALive: " + ALive +
                ", NotALiveCount: " + NotALiveCount +
                ", Task: " + Task?.Id +
                ", TargetFolder: " + TargetFolder +
                ", TargetFilename: " + TargetFilename +
                "}";
        }

    }
}
