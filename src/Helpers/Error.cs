/*
 * Defines integer error codes grouped by their thousands digit, one group per stage: app level,
 * device list, format tool, download, extraction and file placement.
 */
namespace RentaZo.Helpers
{
    class Error
    {
        // 1xxx はアプリ基本レベルのエラー
        public static int ERR_DLL_NOT_FOUND = 1001;
        public static int ERR_USB_DETACHED = 1002;
        public static int ERR_INSUFFICIENT_DISK_SPACE = 1003;

        // 2xxx はdevice-listレベルのエラー
        public static int ERR_INVALID_APP_ITEM = 2001;
        public static int ERR_INVALID_DEVICE_FW_ITEM = 2002;

        // 3xxx はフォーマットツールのエラー
        public static int ERR_FORMAT_ERROR_BASE = 3000;
        public static int ERR_FORMAT_FAILED = 3100;

        // 4xxx はダウンロードのエラー
        public static int ERR_DOWNLOAD_FAILED = 4001;
        public static int ERR_DOWNLOAD_INVALID_MD5 = 4002;
        public static int ERR_DOWNLOAD_INVALID_SIZE = 4003;

        // 5xxx は解凍のエラー
        public static int ERR_EXTRACT_FAILED = 5001;

        // 6xxx はファイル配置のエラー
        public static int ERR_COPY_FAILED = 6001;

        /// <summary>
        /// Unhandled errors sit at 7000, outside the numbered groups above.
        /// </summary>
        public static int ERR_UNHANDLED = 7000;
    }
}
