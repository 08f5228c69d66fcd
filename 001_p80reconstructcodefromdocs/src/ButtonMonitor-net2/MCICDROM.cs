/*
 * Toggles a CD drive's tray through MCI command strings sent to winmm: ToggleTray opens the drive
 * under an alias, asks for its mode, sets the door to the other state and closes the alias again.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace RENNOTIX.Utilites
{
    public class MCICDROM
    {
        [DllImport("winmm.dll", CharSet = CharSet.Auto)]
        public static extern int mciSendString(string command, StringBuilder returnString, int returnLength, IntPtr callback);

        public string DriveLetter { get; set; }

        // opens the drive's tray when it is closed, closes it when it is open
        public void ToggleTray()
        {
            string alias = "cd" + DriveLetter;
            StringBuilder mode = new StringBuilder(128);
            mciSendString("open " + DriveLetter + ": type cdaudio alias " + alias, null, 0, IntPtr.Zero);
            mciSendString("status " + alias + " mode", mode, mode.Capacity, IntPtr.Zero);
            // Any reply other than exactly "open" makes this command open the door.
            mciSendString("set " + alias + " door " + (mode.ToString() == "open" ? "closed" : "open"), null, 0, IntPtr.Zero);
            // Closing the alias frees it, so the next ToggleTray can open it under the same name.
            mciSendString("close " + alias, null, 0, IntPtr.Zero);
        }
    }
}
