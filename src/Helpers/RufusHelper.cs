/*
 * Connects a native formatting library to WPF. Init gives the library a window handle and a label,
 * and a hook on that window decodes the WM_COPYDATA messages it receives into the public events.
 * GetDevices, DeviceRemove and Format only forward the stored handle and their arguments to the
 * wrapper, so Init must run first; otherwise they pass a zero handle. The same hook turns
 * WM_DEVICECHANGE notifications into OnDeviceChanged and OnDeviceRemoved. All events are raised
 * from the window hook, so subscribers run on that window's dispatcher thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using static RentaZo.Helpers.RufusWrapper;

namespace RentaZo.Helpers
{
    public class RufusHelper
    {
        public delegate void DeviceChanged();
        public event DeviceChanged OnDeviceChanged;

        /// <summary>
        /// Raised once for each decoded listing message that carries a drive letter; label is that
        /// single letter and index is passed through from the message unchanged.
        /// </summary>
        public delegate void DeviceList(String name, String label, int index);
        public event DeviceList OnDeviceList;

        public delegate void DeviceRemoved(String volume);
        public event DeviceRemoved OnDeviceRemoved;

        public delegate void GetDeviceFinish();
        public event GetDeviceFinish OnGetDeviceFinish;

        public delegate void FormatDone(String volume);
        public event FormatDone OnFormatDone;

        /// <summary>
        /// msg is the text from the message and id its FILE_SYSTEM_CALLBACK_COMMAND code;
        /// FCC_CANT_QUICK_FORMAT never reaches this event.
        /// </summary>
        public delegate void FormatError(string msg, int id);
        public event FormatError OnFormatError;

        RufusWrapperClass mRufusWrapper = new RufusWrapperClass();
        private static RufusHelper mInstance = null;
        /// <summary>
        /// Sent to the library only once, inside Init, so changing it afterwards has no effect on
        /// an initialized instance.
        /// </summary>
        private String mLabel = "Rentazo-USB";
        /// <summary>
        /// Stays zero until Init runs, and doubles as the flag that makes Init's work happen only
        /// once.
        /// </summary>
        private IntPtr mWindowHandle = IntPtr.Zero;

        /// <summary>
        /// Returns one shared instance, created on the first call, so every caller shares the same
        /// events and window handle.
        /// </summary>
        public static RufusHelper GetInstance ( )
        {
            if ( mInstance == null )
            {
                mInstance = new RufusHelper();
            }
            return mInstance;
        }

        /// <summary>
        /// Only the first call does anything: it stores the handle, initializes the library with
        /// it, sets the label and then hooks the window. A later call with a different HwndSource
        /// is ignored, and that window never gets the hook.
        /// </summary>
        public void Init ( HwndSource hwnd )
        {
            if ( mWindowHandle == IntPtr.Zero )
            {
                mWindowHandle = hwnd.Handle;
                mRufusWrapper.wrapper_initLibrary(mWindowHandle);
                // The label is put into an unmanaged UTF-16 buffer for the call and freed as soon
                // as the call returns.
                IntPtr labelUni = Marshal.StringToHGlobalUni(mLabel);
                mRufusWrapper.wrapper_SetLabel(labelUni);
                Marshal.FreeHGlobal(labelUni);
                hwnd.AddHook(WndProc);
            }
        }

        /// <summary>
        /// Returns nothing; drives surface only through OnDeviceList when the hook decodes the
        /// library's messages.
        /// </summary>
        public void GetDevices ( )
        {
            mRufusWrapper.wrapper_GetDevices(mWindowHandle, 0);
        }

        public void DeviceRemove ( int number )
        {
            mRufusWrapper.wrapper_DeviceRemove(mWindowHandle, number);
        }

        /// <summary>
        /// Passes the wrapper's return value through unchanged; completion and errors are reported
        /// separately through OnFormatDone and OnFormatError from the hook.
        /// </summary>
        public int Format ( int number, int format_type )
        {
            return mRufusWrapper.wrapper_Format(mWindowHandle, number, format_type);
        }

        /// <summary>
        /// Keeps exceptions from escaping into the WPF message loop; a failed message logs its
        /// stack trace and returns zero.
        /// </summary>
        private IntPtr WndProc ( IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled )
        {
            try
            {
                return WndProc_I(hwnd, msg, wParam, lParam, ref handled);
            }catch (Exception e)
            {
                Log.e("Rufus", e.StackTrace);
            }
            return IntPtr.Zero;
        }

        private IntPtr WndProc_I ( IntPtr hWnd, int nMsg, IntPtr wParam, IntPtr lParam, ref bool handled )
        {
            // 0x4A is WM_COPYDATA: lParam points to a COPYDATASTRUCT whose dwData selects the
            // message kind and whose lpData holds the RufusMessage payload.
            if ( nMsg == 0x4A )
            {
                RufusMessage message = new RufusMessage();

                try
                {
                    COPYDATASTRUCT dataStruct = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
                    // A payload of any other size is dropped silently. With a Unicode char set the
                    // expected size is 2048 × 2 + 4 + 4 = 4104 bytes.
                    if ( dataStruct.cbData == Marshal.SizeOf(message) )
                    {
                        message = (RufusMessage)Marshal.PtrToStructure(dataStruct.lpData, typeof(RufusMessage));

                        if ( dataStruct.dwData.ToInt32() == 0x2001 )
                        {
                            // data carries the drive letter as a character code; zero means there
                            // is no letter, so the drive is logged and not listed.
                            if ( message.data == 0 )
                            {
                                Log.e("Rufus", "drive no name\r\n");
                            }
                            else
                            {
                                string name = message.CommandLine;
                                // For example, data = 69 gives the label "E".
                                String label = ((Char)message.data).ToString();
                                int index = message.index;

                                if ( OnDeviceList != null )
                                {
                                    OnDeviceList(name, label, index);
                                }
                            }
                        }
                        else if ( dataStruct.dwData.ToInt32() == 0x2002 )
                        {
                            // Only index 4 raises OnFormatDone; any other index under this kind is
                            // ignored.
                            if ( message.index == 4 )
                            {
                                String label = ((Char)message.data).ToString();
                                if ( OnFormatDone != null )
                                {
                                    OnFormatDone(label);
                                }
                            }
                        }
                        else if ( dataStruct.dwData.ToInt32() == 0x2004 )
                        {
                            message = (RufusMessage)Marshal.PtrToStructure(dataStruct.lpData, typeof(RufusMessage));
                            // A drive that can't be quick-formatted is reformatted instead of raising
                            // OnFormatError.
                            if ( message.index == (int)FILE_SYSTEM_CALLBACK_COMMAND.FCC_CANT_QUICK_FORMAT )
                            {
                                Log.e("Rufus", "ERROR!!!!!!! Do Reformat!!!!!!");
                                mRufusWrapper.reformat(mWindowHandle);
                            }
                            else if ( OnFormatError != null )
                            {
                                OnFormatError(message.CommandLine, message.index);
                            }
                        }
                        else if ( dataStruct.dwData.ToInt32() == 0x2005 )
                        {
                            // The payload is not read, but it still has to pass the size check
                            // above.
                            if ( OnGetDeviceFinish != null )
                            {
                                OnGetDeviceFinish();
                            }
                        }
                        else if ( dataStruct.dwData.ToInt32() == 0x2003 )
                        {
                            message = (RufusMessage)Marshal.PtrToStructure(dataStruct.lpData, typeof(RufusMessage));
                            // Trim removes leading and trailing whitespace, such as line breaks,
                            // before the text is logged.
                            Log.d("LOG", message.CommandLine.Trim());
                        }
                    }
                }catch (Exception e)
                {
                    Log.e("Rufus", e.ToString());
                }
                // Every WM_COPYDATA message is marked handled, including dropped or failed ones,
                // so default processing never sees it.
                handled = true;
            }
            else if ( nMsg == 0x219 )
            {
                // 0x8000 (arrival) and 0x8006 (custom event) only raise OnDeviceChanged and read
                // no device details.
                if ( wParam.ToInt32() == 0x8000 )
                {
                    if(OnDeviceChanged != null)
                    {
                        OnDeviceChanged();
                    }
                }
                else if ( wParam.ToInt32() == 0x8006 )
                {
                    if ( OnDeviceChanged != null )
                    {
                        OnDeviceChanged();
                    }
                }
                else if ( wParam.ToInt32() == 0x8004 )
                {
                    // 0x8004 (removal complete): OnDeviceChanged fires first, then OnDeviceRemoved
                    // with the drive letter.
                    if ( OnDeviceChanged != null )
                    {
                        OnDeviceChanged();
                    }
                    DevBroadcastVolume volume = (DevBroadcastVolume)Marshal.PtrToStructure(lParam, typeof(DevBroadcastVolume));
                    // Only a volume (device type 2) carries a drive mask.
                    if ( OnDeviceRemoved != null && volume.DeviceType == 2 )
                    {
                        // Mask has one bit per drive letter; for example, mask 16 (bit 4) gives
                        // "E".
                        OnDeviceRemoved(Util.DriveMaskToLetter(volume.Mask));
                    }
                }
            }
            return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Status codes compared with RufusMessage.index for kind 0x2004 messages; only
    /// FCC_CANT_QUICK_FORMAT (9) is acted on here, by reformatting.
    /// </summary>
    public enum FILE_SYSTEM_CALLBACK_COMMAND
    {
        FCC_PROGRESS                    = 0,
        FCC_DONE_WITH_STRUCTURE         = 1,
        FCC_UNKNOWN2                    = 2,
        FCC_INCOMPATIBLE_FILE_SYSTEM    = 3,
        FCC_UNKNOWN4                    = 4,
        FCC_UNKNOWN5                    = 5,
        FCC_ACCESS_DENIED               = 6,
        FCC_MEDIA_WRITE_PROTECTED       = 7,
        FCC_VOLUME_IN_USE               = 8,
        FCC_CANT_QUICK_FORMAT           = 9,
        FCC_UNKNOWNA                    = 10,
        FCC_DONE                        = 11,
        FCC_BAD_LABEL                   = 12,
        FCC_UNKNOWND                    = 13,
        FCC_OUTPUT                      = 14,
        FCC_STRUCTURE_PROGRESS          = 15,
        FCC_CLUSTER_SIZE_TOO_SMALL      = 16,
        FCC_CLUSTER_SIZE_TOO_BIG        = 17,
        FCC_VOLUME_TOO_SMALL            = 18,
        FCC_VOLUME_TOO_BIG              = 19,
        FCC_NO_MEDIA_IN_DRIVE           = 20,
        FCC_UNKNOWN15                   = 21,
        FCC_UNKNOWN16                   = 22,
        FCC_UNKNOWN17                   = 23,
        FCC_DEVICE_NOT_READY            = 24,
        FCC_CHECKDISK_PROGRESS          = 25,
        FCC_UNKNOWN1A                   = 26,
        FCC_UNKNOWN1B                   = 27,
        FCC_UNKNOWN1C                   = 28,
        FCC_UNKNOWN1D                   = 29,
        FCC_UNKNOWN1E                   = 30,
        FCC_UNKNOWN1F                   = 31,
        FCC_READ_ONLY_MODE              = 32,
    }

    /// <summary>
    /// Ids are numbered from 0 after FS_UNKNOWN (-1), so FS_MAX equals 6, the count of real file
    /// systems.
    /// </summary>
    public enum FS_TYPE
    {
        FS_UNKNOWN = -1,
        FS_FAT16,
        FS_FAT32,
        FS_NTFS,
        FS_UDF,
        FS_EXFAT,
        FS_REFS,
        FS_MAX
    };

    /// <summary>
    /// Must match the sender's payload byte for byte. CharSet.Auto makes CommandLine a 2048-char
    /// inline UTF-16 buffer, which is read up to its first null.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct RufusMessage
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2048)]
        public string CommandLine;
        public int index;
        public int data;
    }


    /// <summary>
    /// Mirrors the Win32 COPYDATASTRUCT; dwData and lpData are pointer-sized, so the layout fits
    /// both 32-bit and 64-bit processes.
    /// </summary>
    [StructLayout ( LayoutKind.Sequential )]
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        public IntPtr lpData;
    }

    /// <summary>
    /// Mirrors the Win32 volume broadcast structure: size, device type and reserved header fields,
    /// then the drive bitmask and flags.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DevBroadcastVolume
    {
        public int Size;
        public int DeviceType;
        public int Reserved;
        public int Mask;
        public Int16 Flags;
    }
}
