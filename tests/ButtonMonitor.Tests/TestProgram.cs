using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ButtonMonitor_net2;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ButtonMonitor.Tests
{
    // The program's folder (ButtonMonitor.exe beside the runner) and the user's files
    public static class TestProgram
    {
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string UserSettings = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Northwind", "Photo Frame", "BM2.settings.xml");
        public static readonly string LanguageSettings = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IOI", "RENNOTIXLangEng", "LANG.settings.xml");

        static TestProgram()
        {
            // ReadLang names the language files after the entry assembly, here the test runner
            string entry = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
            // Copies each ButtonMonitor.* file to the runner's name with the same ending.
            // Overwrite is on so a rerun does not fail on the existing copies.
            foreach (string file in Directory.GetFiles(Path.Combine(Folder, "IOILangEng"), "ButtonMonitor.*"))
                File.Copy(file, Path.Combine(Path.GetDirectoryName(file), entry + Path.GetFileName(file).Substring("ButtonMonitor".Length)), true);
        }

        public static void WriteUserSettings(string xml)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(UserSettings));
            File.WriteAllText(UserSettings, xml);
        }
    }

    // frmBM as Program.Main runs it, on its own UI thread: one a process, since its mutex ends the process
    // at the second. Button 1 smartcopy, button 2 a file: program; the simulated button device is present,
    // and the suite's programs are scripts that record their start.
    public class ProgramFixture : IDisposable
    {
        /// <summary>
        /// The file name is the VID/PID that the fixture's settings list; the stub looks for it in
        /// the folder of IOIHID_DEVICES.
        /// </summary>
        public readonly string Device = Path.Combine(TestProgram.Folder, "IOIHID", "0A480A48");
        public readonly string Log = Path.Combine(TestProgram.Folder, "started.log");
        public readonly Thread UI;
        public frmBM Form;

        public ProgramFixture()
        {
            foreach (string program in new[] { "SmartCopy.exe", "tool.exe" })
            {
                // Each start appends "<name> <args>" to the log, e.g. "SmartCopy.exe -j00". Needs
                // /bin/sh, and chmod makes the script runnable.
                File.WriteAllText(Path.Combine(TestProgram.Folder, program), "#!/bin/sh\necho \"$(basename \"$0\")\" \"$@\" >> '" + Log + "'\n");
                Process.Start("chmod", "+x " + Path.Combine(TestProgram.Folder, program)).WaitForExit();
            }
            // Emptied so Started counts only this run's starts.
            File.WriteAllText(Log, "");
            Directory.CreateDirectory(Path.GetDirectoryName(Device));
            File.WriteAllText(Device, "");
            // Set before the form starts, so that the device lookup uses this folder.
            Environment.SetEnvironmentVariable("IOIHID_DEVICES", Path.GetDirectoryName(Device));
            // With no saved language, Step1 expects English to be checked.
            File.Delete(TestProgram.LanguageSettings);
            TestProgram.WriteUserSettings("<settings><ButtonsInfo>"
                + "<ButtonInfo DisplayName=\"SmartCopy\" Button=\"1\" Action=\"smartcopy\" CanConfig=\"true\" />"
                + "<ButtonInfo DisplayName=\"Tool\" Button=\"2\" Action=\"file:tool.exe\" CanConfig=\"false\" />"
                + "</ButtonsInfo><VidsPids><string>0A480A48</string></VidsPids></settings>");

            // Form is only assigned on the UI thread; waiting for Load makes sure it is set before
            // any Invoke.
            ManualResetEvent loaded = new ManualResetEvent(false);
            UI = new Thread(() =>
            {
                Application.EnableVisualStyles();
                Form = new frmBM();
                Form.Load += (s, e) => loaded.Set();
                Application.Run(Form);
            });
            // WinForms needs an STA thread.
            UI.SetApartmentState(ApartmentState.STA);
            UI.Start();
            Assert.True(loaded.WaitOne(30000), "frmBM did not start");
            // Deleted only after Load; later tests in this process start with no settings file.
            File.Delete(TestProgram.UserSettings);
        }

        public T OnUI<T>(Func<T> f)
        {
            // Invoke blocks until the delegate has run on the UI thread. Its result comes back as
            // an object, hence the cast.
            return (T)Form.Invoke(f);
        }

        public T Field<T>(string name)
        {
            // A private instance field read by reflection; a wrong name makes GetField give null,
            // and GetValue then throws.
            return (T)typeof(frmBM).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public void Press(int button)
        {
            // Needs the "\n": the stub reads only complete lines.
            File.AppendAllText(Device, button + "\n");
        }

        // the next program that a button or menu starts, with its arguments
        public string NextStart(int before)
        {
            // Polls up to 100 × 100 ms = 10 s. It returns null if no new start was logged by then.
            for (int i = 0; i < 100 && Started() <= before; i++)
                Thread.Sleep(100);
            return File.ReadAllLines(Log).ElementAtOrDefault(before);
        }

        public int Started()
        {
            return File.ReadAllLines(Log).Length;
        }

        public void Dispose()
        {
            // Step9 may have ended the UI thread already, and then the form cannot be invoked.
            if (UI.IsAlive)
                Form.Invoke(new Action(Form.Close));
        }
    }

    // the tests of one frmBM run in the order of their names: the device's removal and Exit come last
    public class ByName : ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
        {
            // Ordinal order puts "Step7_" before "Step7b", because '_' (0x5F) sorts below 'b'
            // (0x62).
            return testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }
}
