/*
 * Keeps the monitor's settings (a list of button mappings, a list of device id strings and two
 * flags) as an XML file under the user's local application data folder. Write serializes the whole
 * object, creating the folder first, and Clean deletes that file. Read loads the file, falls back
 * to a copy beside the executable, and fills any missing list with one default entry. Any
 * exception during Read yields a fully defaulted object instead of propagating. Private helpers
 * also round-trip a string through Triple DES and Base64.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;

namespace ButtonMonitor_net2
{
    /// <summary>
    /// One button mapping; each field is written as an XML attribute rather than a child element.
    /// </summary>
    public class ButtonInfo
    {

        [XmlAttribute("DisplayName")]
        public string DisplayName;
        [XmlAttribute("Button")]
        public int Button;
        [XmlAttribute("Action")]
        public string Action;
        [XmlAttribute("CanConfig")]
        public bool CanConfig;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances while
        /// deserializing.
        /// </summary>
        public ButtonInfo() { }
        public ButtonInfo(string displayname, int button, string action, bool canconfig)
        {
            DisplayName = displayname;
            Button = button;
            Action = action;
            CanConfig = canconfig;
        }
    }
    // these are serialized to XML
    public class settings
    {
        /// <summary>
        /// XmlSerializer writes only public members, so these fields are stored through the
        /// AutoStartWithWindows and CheckButtonNoCard properties.
        /// </summary>
        private bool m_CheckButtonNoCard;
        private bool m_AutoStartWithWindows;

        /// <summary>
        /// The constructor leaves both lists null; only Read fills them, so an object built with
        /// new settings() has null lists.
        /// </summary>
        public List<ButtonInfo> ButtonsInfo { get; set; }
        public List<string> VidsPids;


        /// <summary>
        /// XmlSerializer runs this constructor before applying file values, so a file lacking a
        /// flag element keeps these defaults.
        /// </summary>
        public settings()
        {
            m_CheckButtonNoCard = false;
            m_AutoStartWithWindows = true;
        }

        //Methods
        public void Clean()
        {
            // This is the path Write produces and Read checks first; once it is deleted, the next
            // Read uses the copy beside the executable or the defaults.
            string xmlPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Northwind\Photo Frame\BM2.settings.xml";
            if (File.Exists(xmlPath))
            {
                File.Delete(xmlPath);
            }
        }
        public void Write()
        {
            XmlSerializer s = new XmlSerializer(typeof(settings));
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Northwind\Photo Frame\";
            // StreamWriter cannot create a file in a missing folder, so the folder is created
            // first.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string pathAndFile = path + "BM2.settings.xml";
            // false overwrites any existing file instead of appending to it.
            TextWriter w = new StreamWriter(pathAndFile, false);
            s.Serialize(w, this);
            w.Close();
        }

        public static settings Read()
        {
            try
            {
                XmlSerializer s = new XmlSerializer(typeof(settings));
                string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Northwind\Photo Frame\BM2.settings.xml";
                if (!File.Exists(path))
                {
                    // Used only when the per-user file is absent.
                    path = Path.GetDirectoryName(Application.ExecutablePath) + @"\BM2.settings.xml";
                }

                if (File.Exists(path))
                {
                    TextReader r = new StreamReader(path);
                    settings thisItem = (settings)s.Deserialize(r);
                    r.Close();

                    // A file that omits these elements deserializes the lists as null, so each one
                    // gets a single default entry.
                    if (thisItem.VidsPids == null)
                    {

                        thisItem.VidsPids = new List<string>();
                        thisItem.VidsPids.Add("0A480A48");
                    }

                    if (thisItem.ButtonsInfo == null)
                    {
                        thisItem.ButtonsInfo = new List<ButtonInfo>();
                        thisItem.ButtonsInfo.Add(new ButtonInfo("smartcopy", 1, "smartcopy", true));
                    }

                    return thisItem;


                }
                else
                {
                    settings p = new settings();
                    // The constructor never sets the lists, so both checks are always true here.
                    if (p.VidsPids == null)
                    {
                        p.VidsPids = new List<string>();
                        p.VidsPids.Add("0A480A48");
                    }
                    if (p.ButtonsInfo == null)
                    {
                        p.ButtonsInfo = new List<ButtonInfo>();
                        p.ButtonsInfo.Add(new ButtonInfo("smartcopy", 1, "smartcopy", true));
                    }

                    return p;
                }
            }
            catch
            {
                //do nothing, default will be returned
                settings p = new settings();
                // Reached on any exception from reading or parsing, such as malformed XML or
                // denied access.
                p.VidsPids = new List<string>();
                p.VidsPids.Add("0A480A48");
                p.ButtonsInfo = new List<ButtonInfo>();
                p.ButtonsInfo.Add(new ButtonInfo("smartcopy", 1, "smartcopy", true));
                return p;
            }
        }

        /// <summary>
        /// The string is converted to UTF-8, encrypted with Triple DES in ECB mode with PKCS7
        /// padding, then Base64-encoded. With useHashing the key is the 16-byte MD5 of the key
        /// string; otherwise the raw UTF-8 bytes are used, and setting Key throws unless there are
        /// 16 or 24 of them.
        /// </summary>
        private string Encrypt(string toEncrypt, bool useHashing)
        {

            byte[] keyArray;
            byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toEncrypt);

            string key = "PLACEHOLDER_KEY_24_BYTES";


            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));

                hashmd5.Clear();
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(key);


            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();

            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            // PKCS7 always pads to a multiple of 8 bytes: a 5-byte input becomes 8 bytes (12
            // Base64 characters), and an 8-byte input becomes 16.
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateEncryptor();
            byte[] resultArray =
              cTransform.TransformFinalBlock(toEncryptArray, 0,
              toEncryptArray.Length);
            tdes.Clear();

            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// This reverses Encrypt and needs the same key string and useHashing value. A wrong key,
        /// bad padding or invalid Base64 makes FromBase64String or TransformFinalBlock throw.
        /// </summary>
        private string Decrypt(string cipherString, bool useHashing)
        {

            byte[] keyArray;
            byte[] toEncryptArray = Convert.FromBase64String(cipherString);



            string key = "PLACEHOLDER_KEY_24_BYTES";

            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));

                hashmd5.Clear();
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(key);


            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();

            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateDecryptor();
            byte[] resultArray =
              cTransform.TransformFinalBlock(toEncryptArray, 0,
              toEncryptArray.Length);
            tdes.Clear();

            return UTF8Encoding.UTF8.GetString(resultArray);
        }

        public bool AutoStartWithWindows
        {
            get { return m_AutoStartWithWindows; }
            set { m_AutoStartWithWindows = value; }
        }

        public bool CheckButtonNoCard
        {
            get { return m_CheckButtonNoCard; }
            set { m_CheckButtonNoCard = value; }
        }
    }


}
