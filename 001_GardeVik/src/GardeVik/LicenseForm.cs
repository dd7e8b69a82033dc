/*
 * Verifies a user name against a hex-encoded RSA signature and keeps the accepted pair
 * XOR-scrambled in the registry. At start-up GetLicense reads and unscrambles the stored pair, and
 * CheckLicense verifies it. New entries come from the embedded HTML page, which calls the public
 * methods through ObjectForScripting: Register checks the pair, then StoreLicense writes it back
 * through the service client in ahApps. The form is borderless and starts minimized, so the page's
 * top band acts as a title bar and DisplayRegWnd brings the window up the first time.
 */
using System;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.Management;
using System.Security.Cryptography;


namespace GardeVik
{
    public partial class LicenseForm : Form
    {
        /// <summary>
        /// Win32 non-client mouse-down message and caption hit-test code, sent together so a click
        /// on the page drags the borderless window.
        /// </summary>
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int HT_CAPTION = 0x2;

        /// <summary>
        /// Single-byte XOR mask shared by GetLicense and EncodeString; it must stay the same in
        /// both or stored licenses stop decoding.
        /// </summary>
        private int dwKey = 0x4a;
        private string xmlKey =
            "<RSAKeyValue><Modulus>o+H3ATPX9VK+EallDjOVA1QoZOqkknH3HmI9sgBmYGcpwY/KHxwi27K7vRg3L6srSI5gvyEZpBPIgbC5u2aTxvvEVnyPB5xEqLvyKTQjLFuhtOnTkdAk1FmTAGp52HqTRXJt2qIXJR1KqoX3dCJkTAJLq3ULSTkdhijVEz9JwcM=</Modulus><Exponent>EQ==</Exponent></RSAKeyValue>";

        /// <summary>
        /// htmlDoc and htmlDocLoaded make sure the MouseDown handler is attached only once across
        /// DocumentCompleted events.
        /// </summary>
        private HtmlDocument htmlDoc;
        private bool htmlDocLoaded = false;

        private bool bLoaded = false;
        public bool bExpired = false;
        public string strUser = "";
        public string strLicense = "";
        public string strHashLicense = "";
        public ResourceManager resManager;
        public GardeVikServiceClient ahApps;

        public LicenseForm()
        {
            InitializeComponent();

            // GetString calls on this manager return null for names it does not hold, so missing
            // entries show empty messages rather than throwing.
            resManager = new ResourceManager("PelbeRex.Resources", Assembly.GetExecutingAssembly());

            // Exposes this form's public methods to the page's script, which is how the page
            // reaches Register, GetXmlPage, DisplayRegWnd and CloseWnd.
            webBrowserReg.ObjectForScripting = this;
            webBrowserReg.Navigate("res://" + AppDomain.CurrentDomain.FriendlyName + "/ah_register.htm");
        }

        /// <summary>
        /// Reads each pair of hex digits as one byte, e.g. "0aff" gives {0x0A, 0xFF}; a trailing
        /// odd digit is dropped, and a bad pair stops parsing and leaves the remaining bytes zero.
        /// </summary>
        private byte[] HexStringtoBytes(string hexString)
        {
            int x = hexString.Length;
            int size = x / 2;
            byte[] data = new byte[size];

            try
            {
                for (int i = 0; i != size; i++)
                {
                    data[i] = (byte)int.Parse(hexString.Substring(i * 2, 2), 
                        System.Globalization.NumberStyles.HexNumber);
                }
            }
            catch
            {
            }

            return data;
        }

        /// <summary>
        /// The license is an RSA signature over the SHA-1 hash of the user's ASCII bytes, checked
        /// with the public key in xmlKey; a malformed license simply fails verification.
        /// </summary>
        public bool CheckLicense(string strUser, string strLicense)
        {            
            byte[] dwUser = Encoding.ASCII.GetBytes(strUser);
            byte[] dwLicense = HexStringtoBytes(strLicense);
            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
            RSA.FromXmlString(xmlKey);

            bool bOK = RSA.VerifyData(dwUser, new SHA1CryptoServiceProvider(), dwLicense);

            return bOK;
        }

        /// <summary>
        /// Returns true only when both registry values exist, the signature verifies and bExpired
        /// is false; the cached fields are set only after a successful check.
        /// </summary>
        public bool GetLicense()
        {
            string strUser = "";
            string strLicense = "";
            char z;

            Microsoft.Win32.RegistryKey key;
            key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\GardeVik");
            if(key == null)
                return false;

            byte[] dw_ahdata1 = (byte[])key.GetValue("ahdata1");
            byte[] dw_ahdata2 = (byte[])key.GetValue("ahdata2");

            if(dw_ahdata1 == null || dw_ahdata2 == null)
                return false;

            // XOR is its own inverse, so this loop undoes EncodeString byte by byte.
            for (int i = 0; i < dw_ahdata1.Length; i++)
            {
                z = (char)dw_ahdata1[i];
                z = (char)(z ^ dwKey);
                strUser = strUser + z;
            }
            for (int i = 0; i < dw_ahdata2.Length; i++)
            {
                z = (char)dw_ahdata2[i];
                z = (char)(z ^ dwKey);
                strLicense = strLicense + z;
            }

            bool check = CheckLicense(strUser, strLicense);

            if (check == true)
            {
                this.strUser = strUser;
                this.strLicense = strLicense;
                this.strHashLicense = GetHash(strLicense);
            }
            else
            {
                return false;
            }

            if(bExpired)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Produces 40 lowercase hex characters, two for each of SHA-1's 20 bytes.
        /// </summary>
        private string GetHash(string strText)
        {
            string strHash = "";
            StringBuilder sb = new StringBuilder();
            byte[] dwData = Encoding.ASCII.GetBytes(strText);
            SHA1 sha1 = new SHA1CryptoServiceProvider();
            byte[] dwDataHash = sha1.ComputeHash(dwData);
         
            for (int i = 0; i < dwDataHash.Length; i++)
                sb.Append(dwDataHash[i].ToString("x2"));

            strHash = sb.ToString();

            return strHash;
        }

        /// <summary>
        /// Any exception, including a null ahApps, is swallowed and reported as false, which
        /// Register turns into REGISTER_ERROR_1.
        /// </summary>
        private bool StoreLicense()
        {
            try
            {
                ahApps.SetHKLMValue("SOFTWARE\\GardeVik", "ahdata1", EncodeString(strUser));
                ahApps.SetHKLMValue("SOFTWARE\\GardeVik", "ahdata2", EncodeString(strLicense));
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The mask is below 0x80, so ASCII input stays ASCII after the XOR and survives
        /// Encoding.ASCII unchanged for GetLicense to read back.
        /// </summary>
        private byte[] EncodeString(string strData)
        {
            StringBuilder sb1 = new StringBuilder(strData);
            StringBuilder sb2 = new StringBuilder(strData.Length);
            char z;
            int i;

            for (i = 0; i < strData.Length; i++)
            {
                z = sb1[i];
                z = (char)(z ^ dwKey);
                sb2.Append(z);
            }

            byte[] dwData = Encoding.ASCII.GetBytes(sb2.ToString());

            return dwData;
        }

        /// <summary>
        /// Removes spaces, tabs and line breaks so a key pasted across several lines still
        /// verifies.
        /// </summary>
        private string StripString(string strData)
        {
            string strOut = "";
            strOut = strData.Replace(" ", "");
            strOut = strOut.Replace("\r", "");
            strOut = strOut.Replace("\n", "");
            strOut = strOut.Replace("\t", "");
            return strOut;
        }

        public void Register(string userText, string licenseText)
        {
            string strInUser;
            string strInLicense;

            strInUser = StripString(userText);
            strInLicense = StripString(licenseText);
            // The fields and the registry change only after the pair verifies, so a rejected entry
            // leaves the current license in place.
            bool check = CheckLicense(strInUser, strInLicense);

            if (check == true)
            {
                strUser = strInUser;
                strLicense = strInLicense;
                strHashLicense = GetHash(strLicense);

                if (!StoreLicense())
                {
                    MessageBox.Show(resManager.GetString("REGISTER_ERROR_1"), "GardeVik", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                MessageBox.Show(resManager.GetString("REGISTER_OK"), "GardeVik", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Hide();
            }
            else
            {
                MessageBox.Show(resManager.GetString("REGISTER_ERROR_2"), "GardeVik", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Does nothing until a document is loaded; otherwise calls the page's displayMsg script
        /// function.
        /// </summary>
        void DisplayMessage(string strMsg)
        {
            if (webBrowserReg.Document != null)
              webBrowserReg.Document.InvokeScript("displayMsg", new string[] { strMsg });
        }
        
        public string GetXmlPage(string strPageName)
        {
            string strPage = "";

            strPage = resManager.GetString(strPageName);

            return strPage;
        }

        private void webBrowserReg_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (webBrowserReg.Document != null && htmlDocLoaded == false)
            {
                htmlDoc = webBrowserReg.Document;
                htmlDoc.MouseDown += new HtmlElementEventHandler(htmlDoc_MouseDown);
                htmlDocLoaded = true;
            }
            // Attached on every completed load because each navigation brings a new body element.
            webBrowserReg.Document.Body.AttachEventHandler("onselectstart", SelectStart);
        }

        void SelectStart(object sender, EventArgs e)
        {
            mshtml.IHTMLWindow2 win = (mshtml.IHTMLWindow2)webBrowserReg.Document.Window.DomWindow;
            // Setting returnValue to false cancels the selection, so page text cannot be
            // highlighted.
            win.@event.returnValue = false;
        }

        void htmlDoc_MouseDown(object sender, HtmlElementEventArgs e)
        {
            // Clicks within the top 68 pixels of the page are passed to the window as caption
            // clicks, letting Windows start a move drag.
            if (e.MousePosition.Y <= 68)
            {
                Message m = Message.Create(this.Handle, WM_NCLBUTTONDOWN, (System.IntPtr)HT_CAPTION, IntPtr.Zero);
                this.WndProc(ref m);
            }              
        }

        public void DisplayRegWnd()
        {
            // The designer starts the form minimized; only the first call restores and centers it,
            // and later calls do nothing.
            if (!bLoaded)
            {
                WindowState = FormWindowState.Normal;
                CenterToScreen();
                bLoaded = true;
            }
        }

        public void CloseWnd()
        {
            Hide();
        }

        private void LicenseForm_Paint(object sender, PaintEventArgs e)
        {
            // The form has no border style, so a dark blue frame is drawn around the client area
            // instead.
            ControlPaint.DrawBorder(e.Graphics, this.ClientRectangle, Color.DarkBlue, ButtonBorderStyle.Solid);
        }
    }
}
