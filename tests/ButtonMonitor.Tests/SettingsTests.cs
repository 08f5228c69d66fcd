/*
 * Tests settings.Read, Write and Clean against the user settings file that TestProgram names. Read
 * gives the file's buttons and VID/PID list, and the defaults (button 1 smartcopy, 0A480A48) where
 * the file is missing or its XML is broken. The last test starts ButtonMonitor.exe under mono and
 * expects it to end.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using ButtonMonitor_net2;
using Xunit;

namespace ButtonMonitor.Tests
{
    public class SettingsTests
    {
        private static string Buttons(settings s)
        {
            // Joins each ButtonInfo as "Button Action", for example "1 smartcopy".
            return string.Join(",", s.ButtonsInfo.Select(b => b.Button + " " + b.Action));
        }

        private static void AssertDefaults(settings s)
        {
            Assert.Equal("1 smartcopy", Buttons(s));
            Assert.Equal(new[] { "0A480A48" }, s.VidsPids);
        }

        [Fact]
        public void Read_returns_the_file_else_the_defaults_where_there_is_none_or_it_is_broken()
        {
            TestProgram.WriteUserSettings("<settings><ButtonsInfo><ButtonInfo DisplayName=\"Photos\" Button=\"3\" Action=\"photoframe\" CanConfig=\"true\" />"
                + "</ButtonsInfo><VidsPids><string>12341234</string></VidsPids></settings>");
            settings s = settings.Read();
            Assert.Equal("3 photoframe", Buttons(s));
            Assert.Equal(new[] { "12341234" }, s.VidsPids);

            // Unterminated XML counts as a broken file.
            TestProgram.WriteUserSettings("<settings><ButtonsInfo>");
            AssertDefaults(settings.Read());
            File.Delete(TestProgram.UserSettings);
            AssertDefaults(settings.Read());
        }

        [Fact]
        public void What_Write_writes_Read_reads_back_and_the_reset_by_Clean_brings_the_defaults()
        {
            settings s = settings.Read();
            s.ButtonsInfo[0].Action = "audioplaylistmaker";
            // VidsPids is a list, so the added ID comes after the existing one when it is read
            // back.
            s.VidsPids.Add("12341234");
            s.Write();
            settings back = settings.Read();
            Assert.Equal("audioplaylistmaker", back.ButtonsInfo[0].Action);
            Assert.Equal(new[] { "0A480A48", "12341234" }, back.VidsPids);

            // Clean resets the stored settings, so the next Read returns the defaults.
            back.Clean();
            AssertDefaults(settings.Read());
        }

        [Fact]
        public void A_start_with_an_argument_other_than_a_ends_at_once_where_AutoStartWithWindows_is_false()
        {
            TestProgram.WriteUserSettings("<settings><AutoStartWithWindows>false</AutoStartWithWindows></settings>");
            try
            {
                // The argument -x is not a, and AutoStartWithWindows is false, so the program
                // should exit with code 0.
                Process p = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(TestProgram.Folder, "ButtonMonitor.exe") + "\" -x") { UseShellExecute = false });
                bool ended = p.WaitForExit(30000);
                // Killing after 30 s keeps a program that stays running from outliving the test.
                if (!ended)
                    p.Kill();
                Assert.True(ended);
                Assert.Equal(0, p.ExitCode);
            }
            finally
            {
                // Deleting the file leaves later tests without these settings.
                File.Delete(TestProgram.UserSettings);
            }
        }
    }
}
