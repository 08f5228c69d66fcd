/*
 * Drives the single frmBM that ProgramFixture runs on its own UI thread, in the order of the test
 * names, so each step starts from the state the step before left. Private controls are reached
 * through reflection and touched only through OnUI. A button press is a line appended to the
 * device file, and a started program shows up as a new line in the fixture's log.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using RENNOTIX.LanguageEngineLib;
using Xunit;

namespace ButtonMonitor.Tests
{
    /// <summary>
    /// Ordinal name order runs Step1 to Step9, with Step7b after Step7_, so removing the device and
    /// Exit come last.
    /// </summary>
    [TestCaseOrderer("ButtonMonitor.Tests.ByName", "ButtonMonitor.Tests")]
    public class FrmBMTests : IClassFixture<ProgramFixture>
    {
        private readonly ProgramFixture f;

        public FrmBMTests(ProgramFixture fixture)
        {
            f = fixture;
        }

        private ToolStripMenuItem Menu(string name)
        {
            return f.Field<ToolStripMenuItem>(name);
        }

        private string[] Texts(ToolStripMenuItem menu)
        {
            // Each item's text gets "*" when it is checked, as in "Deutsch (German)*"; every
            // drop-down item must be a ToolStripMenuItem, since each one is cast.
            return f.OnUI(() => menu.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text + (((ToolStripMenuItem)i).Checked ? "*" : "")).ToArray());
        }

        private void Click(ToolStripItem item)
        {
            // The 0 only fills OnUI's return value.
            f.OnUI(() => { item.PerformClick(); return 0; });
        }

        [Fact]
        public void Step1_Start_shows_the_texted_tray_menu_and_that_no_reader_is_found()
        {
            NotifyIcon tray = f.Field<NotifyIcon>("NITrayIcon");
            Assert.True(tray.Visible);
            Assert.Equal("No device found", tray.Text);
            Assert.Equal(new[] { "About", "Settings", "Language", "Exit" }, f.OnUI(() => tray.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray()));
            Assert.Equal(new[] { "English (English)*", "Deutsch (German)" }, Texts(Menu("MILanguage")));
        }

        [Fact]
        public void Step2_About_shows_name_version_and_copyright_and_OK_hides_it()
        {
            Click(Menu("MIAbout"));
            Assert.True(f.OnUI(() => f.Form.Visible));
            Assert.Equal("Button Monitor Version " + Application.ProductVersion, f.OnUI(() => f.Form.Controls["labAbout1"].Text));
            Assert.Equal("Copyright © RENNOTIX", f.OnUI(() => f.Form.Controls["labAbout2"].Text));
            f.OnUI(() => { ((Button)f.Form.Controls["cmdOk"]).PerformClick(); return 0; });
            Assert.False(f.OnUI(() => f.Form.Visible));
        }

        [Fact]
        public void Step4_Language_changes_every_text_at_once_and_is_remembered()
        {
            ToolStripMenuItem language = Menu("MILanguage");
            // Index 1 is German, second in the list that Step1 checks.
            Click(language.DropDownItems[1]);
            Assert.Equal(new[] { "English (English)", "Deutsch (German)*" }, Texts(language));
            Assert.Equal("Info|Einstellungen|Sprache|Kein Gerät gefunden", f.OnUI(() => string.Join("|",
                Menu("MIAbout").Text, Menu("MIChangeStorage").Text, language.Text, f.Field<NotifyIcon>("NITrayIcon").Text)));
            // A new Read picks up the chosen language, so the choice was saved.
            Assert.Equal("DE_German.xml", LanguageEngine.Read().CurrentLanguage.FileName);
            // Switching back to English leaves the later steps with English texts.
            Click(language.DropDownItems[0]);
            Assert.Equal("About", f.OnUI(() => Menu("MIAbout").Text));
        }

        [Fact]
        public void Step5_Settings_lists_the_configurable_buttons_and_opens_their_settings()
        {
            ToolStripMenuItem settings = Menu("MIChangeStorage");
            Assert.Equal(new[] { "SmartCopy" }, Texts(settings));
            // The log's line count before the click; NextStart then returns the line at that
            // index.
            int before = f.Started();
            Click(settings.DropDownItems[0]);
            // The log line holds the started script's name and its arguments.
            Assert.Equal("SmartCopy.exe -f", f.NextStart(before));
        }

        [Fact]
        public void Step7_A_press_starts_the_action_of_its_button()
        {
            int before = f.Started();
            f.Press(1);
            Assert.Equal("SmartCopy.exe -j00", f.NextStart(before));
            f.Press(2);
            // The first press took the line at index before, so the second one's line comes at
            // before + 1.
            Assert.Equal("tool.exe", f.NextStart(before + 1));
        }

        [Fact]
        public void Step7b_A_press_of_a_button_that_no_ButtonInfo_names_starts_nothing()
        {
            int before = f.Started();
            f.Press(5);
            // Button 1's start marks that the press of 5 was handled; the sleep gives a late start
            // time to show before the count is checked.
            f.Press(1);
            Assert.Equal("SmartCopy.exe -j00", f.NextStart(before));
            Thread.Sleep(500);
            Assert.Equal(before + 1, f.Started());
        }

        [Fact]
        public void Step8_After_the_device_is_removed_a_press_starts_nothing()
        {
            int before = f.Started();
            File.Delete(f.Device);
            // The wait is longer than the watcher's 100 ms poll, so the removal is seen before the
            // file is written again.
            Thread.Sleep(500);
            File.WriteAllText(f.Device, "");
            f.Press(1);
            Thread.Sleep(1000);
            Assert.Equal(before, f.Started());
        }

        [Fact]
        public void Step9_Exit_ends_the_program()
        {
            Click(Menu("exitforToolStripMenuItem"));
            // Join is true only once Application.Run has returned and the UI thread has ended
            // within 10 s.
            Assert.True(f.UI.Join(10000));
        }
    }
}
