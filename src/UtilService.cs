/*
 * Static Windows helpers. They power the machine off through functions looked up in ntdll.dll, and
 * turn text into a 26-character base-36 code. They also format seconds as hh:mm:ss, show or hide
 * the taskbar, and confine the mouse cursor to a rectangle. The last helper builds a broadcast
 * address from the host's first IPv4 address. ntdll.dll is loaded once, when the class is first
 * used.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace RangeProtocol
{
    public class UtilService
    {
        /// <summary>
        /// Digit alphabet for base 36; a character's index is its digit value.
        /// </summary>
        private const string BASE_CHAR = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string path);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr lib, string funcName);


        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr lib);

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool ShowWindow(IntPtr hWnd, uint nCmdShow);

        /// <summary>
        /// Four sequential ints match the native rectangle layout, and using a class lets null be
        /// passed to ClipCursor.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class Rect
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        [DllImport("user32.dll")]
        static extern bool ClipCursor(Rect rect);

        private static IntPtr hLib = LoadLibrary("ntdll.dll");

        private delegate uint RtlAdjustPrivilege(int Privilege, bool Enable, bool CurrentThread, ref int Enabled);
        private delegate uint ZwShutdownSystem(int ShutdownAction);

        /// <summary>
        /// Looks up the exported function by name and wraps its address in a delegate of type t,
        /// which must match the native signature.
        /// </summary>
        private static Delegate GetDelegate(string APIName, Type t, IntPtr hLib)
        {
            IntPtr Address = GetProcAddress(hLib, APIName);
            return Marshal.GetDelegateForFunctionPointer(Address, t);
        }

        /// <summary>
        /// 关机
        /// </summary>
        public static void Shutdown(int para)
        {
            RtlAdjustPrivilege adjustPrivilege = (RtlAdjustPrivilege)GetDelegate("RtlAdjustPrivilege", typeof(RtlAdjustPrivilege), hLib);
            ZwShutdownSystem shutdownSystem = (ZwShutdownSystem)GetDelegate("ZwShutdownSystem", typeof(ZwShutdownSystem), hLib);
            int enabled = 0;
            // Enables privilege number 19 for the process, since CurrentThread is false, before
            // asking for shutdown; para is passed unchanged as the shutdown action.
            adjustPrivilege(19, true, false, ref enabled);
            shutdownSystem(para);
        }
            
        /// <summary>
        /// Hashes the UTF-8 text with MD5 and splits the 32 hex digits into two 64-bit halves. Each
        /// half is written as 13 base-36 digits, giving 26 characters of 0-9 and A-Z. Since 36^12
        /// is below 2^64 and 36^13 is above it, 13 digits always hold a half without loss.
        /// </summary>
        public static string GenerateCode(string text)
        {
            var md5 = new MD5CryptoServiceProvider();
            var code = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text)), 0).Replace("-", "").ToUpper();

            string strHigh = code.Substring(0, 16);
            string strLow = code.Substring(16);

            ulong high = System.UInt64.Parse(strHigh, System.Globalization.NumberStyles.HexNumber);
            ulong low = System.UInt64.Parse(strLow, System.Globalization.NumberStyles.HexNumber);

            const int LONG_NO_LENGTH = 13;
            string strHighNo = GetLongNo(high, LONG_NO_LENGTH); // 0-9, A-Z
            string strLowNo = GetLongNo(low, LONG_NO_LENGTH); 

            return strHighNo + strLowNo;
        }

        private static String GetLongNo(ulong num, int length)
        {
            String mRet = "";
            while (num > 0)
            {
                // Example: 71 gives digit 35 ('Z'), then 1 gives '1', so "1Z", which is padded to
                // thirteen characters.
                int i = (Int32)(num % 36);
                mRet = BASE_CHAR[i] + mRet;
                num = num / 36;
            }
            // Keeps the low-order digits when too long; with length 13 and a ulong this branch is
            // never taken.
            if (mRet.Length > length)
                mRet = mRet.Substring(mRet.Length - length);
            else
                mRet = mRet.PadLeft(length, '0');

            return mRet;
        }

        /// <summary>
        /// 时间格式
        /// </summary>
        public static string TimeFomart(Double seconds)
        {
            // Hours counts whole days too, so 90000 seconds (25 hours) shows as "25:00:00".
            // Fractions of a second are dropped.
            var date = TimeSpan.FromSeconds(seconds);
            // TotalHours includes days. Example: 3725 seconds gives "01", 2 minutes and 5 seconds,
            // so "01:02:05".
            var hour = date.TotalHours < 10 ? string.Format("0{0}", (int)date.TotalHours) : ((int)date.TotalHours).ToString();
            var min = date.Minutes < 10 ? string.Format("0{0}", date.Minutes) : date.Minutes.ToString();
            var sec = date.Seconds < 10 ? string.Format("0{0}", date.Seconds) : date.Seconds.ToString();
            return string.Format("{0}:{1}:{2}", hour, min, sec);
        }

        /// <summary>
        /// 显示底部任务栏
        /// </summary>
        public static void ShowTaskbar(bool isShow)
        {
            try
            {
                // Looks up top-level windows by class: the taskbar and the first top-level window
                // of class Button. 1 shows them and 0 hides them.
                IntPtr trayWnd = FindWindowEx(IntPtr.Zero, IntPtr.Zero, "Shell_TrayWnd", null);
                IntPtr buttonWnd = FindWindowEx(IntPtr.Zero, IntPtr.Zero, "Button", null);

                if (isShow)
                {
                    ShowWindow(trayWnd, 1);
                    ShowWindow(buttonWnd, 1);
                }
                else
                {
                    ShowWindow(trayWnd, 0);
                    ShowWindow(buttonWnd, 0);
                }
            }
            catch { }
        }

        /// <summary>
        /// 鼠标限制区域
        /// </summary>
        public static void SetClipCursor(bool clip,int x = 0,int y = 0,int width = 0,int height = 0)
        {
            if (clip)
            {
                // The right and bottom edges are x + width and y + height. With x=100 and
                // width=800, X is confined to 100..900. Passing null removes the limit.
                var rect = new Rect {left = x, top = y, right = x + width, bottom = y + height};
                ClipCursor(rect);
            }
            else
                ClipCursor(null);
        }

        /// <summary>
        /// 获取广播IP地址
        /// </summary>
        public static string GetBoardCastIP()
        {
            string ip = string.Empty;
            // Takes the first IPv4 address in the order the resolver returns them.
            var addressList = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
            foreach (var item in addressList)
            {
                if (item.AddressFamily == AddressFamily.InterNetwork)
                {
                    ip = item.ToString();
                    break;
                }
            }

            var sips = ip.Split('.');
            if (sips.Length == 4)
            {
                var sipResult = sips.Take(3);
                var sb = new StringBuilder();
                foreach (var item in sipResult)
                {
                    sb.AppendFormat("{0}.", item);
                }

                sb.Append("255");

                return sb.ToString();
            }
            else
                return ip;
        }
    }
}
