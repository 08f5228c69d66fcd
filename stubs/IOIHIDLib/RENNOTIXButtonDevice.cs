// Stand-in for the maker's IOIHIDLib (the RENNOTIX reader's HID button device), which can't be had.
// The device is a file named after its VID/PID in the folder that IOIHID_DEVICES names (default: IOIHID
// in the temp folder); it is present while that file exists. Each line appended to it that holds a
// button number 1-8 is a press of that button; deleting the file removes the device.
using System;
using System.IO;
using System.Threading;

namespace IOIHIDLib
{
    public class RENNOTIXButtons
    {
        public bool rennotixButton1, rennotixButton2, rennotixButton3, rennotixButton4;
        public bool rennotixButton5, rennotixButton6, rennotixButton7, rennotixButton8;
    }

    public class RENNOTIXButtonChangedEventArgs : EventArgs
    {
        public RENNOTIXButtons Button = new RENNOTIXButtons();
    }

    public delegate void RENNOTIXButtonChangedEventHandler(object sender, RENNOTIXButtonChangedEventArgs args);

    public class RENNOTIXButtonDevice
    {
        public event RENNOTIXButtonChangedEventHandler OnButtonChanged;
        public event EventHandler OnDeviceRemoved;

        private readonly string path;

        public static RENNOTIXButtonDevice FindRENNOTIXButton(string vidPid)
        {
            string folder = Environment.GetEnvironmentVariable("IOIHID_DEVICES");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Path.GetTempPath(), "IOIHID");
            string path = Path.Combine(folder, vidPid);
            return File.Exists(path) ? new RENNOTIXButtonDevice(path) : null;
        }

        private RENNOTIXButtonDevice(string path)
        {
            this.path = path;
            int done = ReadLines().Length;
            Thread watch = new Thread(() => Watch(done));
            watch.IsBackground = true;
            watch.Start();
        }

        private void Watch(int done)
        {
            while (File.Exists(path))
            {
                string[] lines = ReadLines();
                for (; done < lines.Length; done++)
                {
                    int button;
                    if (int.TryParse(lines[done].Trim(), out button) && button >= 1 && button <= 8)
                    {
                        RaiseButtonChanged(button);
                        RaiseButtonChanged(0);
                    }
                }
                Thread.Sleep(100);
            }
            if (OnDeviceRemoved != null)
                OnDeviceRemoved(this, EventArgs.Empty);
        }

        private void RaiseButtonChanged(int button)
        {
            RENNOTIXButtonChangedEventArgs args = new RENNOTIXButtonChangedEventArgs();
            RENNOTIXButtons b = args.Button;
            b.rennotixButton1 = button == 1; b.rennotixButton2 = button == 2;
            b.rennotixButton3 = button == 3; b.rennotixButton4 = button == 4;
            b.rennotixButton5 = button == 5; b.rennotixButton6 = button == 6;
            b.rennotixButton7 = button == 7; b.rennotixButton8 = button == 8;
            if (OnButtonChanged != null)
                OnButtonChanged(this, args);
        }

        // the complete lines of the file; none while it can't be read
        private string[] ReadLines()
        {
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    string text = new StreamReader(fs).ReadToEnd();
                    return text.Substring(0, text.LastIndexOf('\n') + 1).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            catch (IOException)
            {
                return new string[0];
            }
        }
    }
}
