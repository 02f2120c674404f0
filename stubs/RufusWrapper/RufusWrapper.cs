// Stand-in for the native USB formatting library, which is a device layer and is not rebuilt
// here. It lists the ready removable drives and answers the way RufusHelper.WndProc_I reads the
// library's replies (WM_COPYDATA to the window), but it formats nothing.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace RentaZo.Helpers
{
    public class RufusWrapper
    {
        private const int WM_COPYDATA = 0x4A;
        private const int MSG_DEVICE = 0x2001;
        private const int MSG_FORMAT = 0x2002;
        private const int MSG_DEVICE_END = 0x2005;
        private const int FORMAT_DONE = 4;

        // Same layout as RufusMessage in RufusHelper, so cbData matches its marshalled size.
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct Message
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2048)]
            public string CommandLine;
            public int index;
            public int data;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CopyData
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref CopyData lParam);

        public class RufusWrapperClass
        {
            public void wrapper_initLibrary(IntPtr hWnd)
            {
            }

            public void wrapper_SetLabel(IntPtr label)
            {
            }

            public void wrapper_DeviceRemove(IntPtr hWnd, int number)
            {
            }

            public void reformat(IntPtr hWnd)
            {
            }

            /// <summary>
            /// A drive's number is its letter's place in the alphabet, so C: is 2.
            /// </summary>
            public void wrapper_GetDevices(IntPtr hWnd, int option)
            {
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    if (drive.DriveType == DriveType.Removable && drive.IsReady)
                    {
                        char letter = char.ToUpperInvariant(drive.Name[0]);
                        send(hWnd, MSG_DEVICE, drive.VolumeLabel, letter - 'A', letter);
                    }
                }
                send(hWnd, MSG_DEVICE_END, "", 0, 0);
            }

            public int wrapper_Format(IntPtr hWnd, int number, int format_type)
            {
                send(hWnd, MSG_FORMAT, "", FORMAT_DONE, 'A' + number);
                return 0;
            }

            private static void send(IntPtr hWnd, int kind, string text, int index, int data)
            {
                Message message = new Message() { CommandLine = text, index = index, data = data };
                int size = Marshal.SizeOf(message);
                IntPtr payload = Marshal.AllocHGlobal(size);
                try
                {
                    Marshal.StructureToPtr(message, payload, false);
                    CopyData copyData = new CopyData() { dwData = new IntPtr(kind), cbData = size, lpData = payload };
                    SendMessage(hWnd, WM_COPYDATA, IntPtr.Zero, ref copyData);
                }
                finally
                {
                    Marshal.FreeHGlobal(payload);
                }
            }
        }
    }
}
