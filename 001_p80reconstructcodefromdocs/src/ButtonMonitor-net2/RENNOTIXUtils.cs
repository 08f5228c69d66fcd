/*
 * Asks Windows Terminal Services whether this process runs in the active console session.
 * GetIsRunningLocally reads the current session's ID with WTSQuerySessionInformation, frees the
 * returned buffer and compares the ID with WTSGetActiveConsoleSessionId.
 */
using System;
using System.Runtime.InteropServices;

namespace RENNOTIX.Utilites
{
    public class RENNOTIXUtils
    {
        public const int WTS_CURRENT_SESSION = -1;

        [DllImport("Wtsapi32.dll")]
        public static extern bool WTSQuerySessionInformation(
            IntPtr hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass,
            out IntPtr ppBuffer, out uint pBytesReturned);

        [DllImport("Kernel32.dll")]
        public static extern int WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", ExactSpelling = true, SetLastError = false)]
        public static extern void WTSFreeMemory(IntPtr memory);

        public enum WTS_INFO_CLASS
        {
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType
        }

        /// <summary>
        /// Returns true when the current session is the active console session. It also returns
        /// true when the query throws, so callers only skip work when the session is known to be a
        /// different one.
        /// </summary>
        public static bool GetIsRunningLocally()
        {
            IntPtr buffer = IntPtr.Zero;
            uint strLength;
            int sid;

            try
            {
                WTSQuerySessionInformation(IntPtr.Zero, WTS_CURRENT_SESSION, WTS_INFO_CLASS.WTSSessionId, out buffer, out strLength);
                sid = Marshal.ReadInt32(buffer);
            }
            catch
            {
                return true;
            }
            finally
            {
                // The WTS call allocates the buffer, so it is released here whether or not reading
                // the ID succeeded.
                if (buffer != IntPtr.Zero)
                    WTSFreeMemory(buffer);
                buffer = IntPtr.Zero;
            }

            // Session IDs are compared directly. For example, current 1 and console 1 give true,
            // and current 2 and console 1 give false.
            if (WTSGetActiveConsoleSessionId() == sid)
                return true;

            return false;
        }
    }
}
