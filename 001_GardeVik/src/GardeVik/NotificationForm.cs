/*
 * Shows a borderless notification popup whose content is a local HTML page in a WebBrowser, with
 * this form exposed to the page's script so the page can call its public methods. DisplayMsg
 * positions the window, starts a fade-in and then passes the text to the page's displayMsg
 * function. Closing requests, except an application exit, are cancelled and turned into a fade-out
 * followed by Hide, so the same instance is reused. The clock timer drives both fades using the
 * shared bShowing flag. Clicks near the top of the page are turned into window drags.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.Threading;

namespace GardeVik
{
    public class NotificationForm : Form
    {
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int HT_CAPTION = 0x2;

        private HtmlDocument htmlDoc;
        /// <summary>
        /// Makes sure the document MouseDown handler is hooked only once, even if DocumentCompleted
        /// fires again.
        /// </summary>
        private bool htmlDocLoaded = false;
        /// <summary>
        /// Fade direction read by clock_Tick: true raises Opacity, false lowers it until the form
        /// hides.
        /// </summary>
        private bool bShowing = true;

        public AutoUpdate ahAutoUpdate;
        public ResourceManager resManager;
        public string strMainSite = "";

        private IContainer components;
        private WebBrowser webBrowserNot;
        private System.Windows.Forms.Timer clock;

        public NotificationForm()
        {
            this.InitializeComponent();

            resManager = new ResourceManager("PelbeRex.Resources", Assembly.GetExecutingAssembly());
            this.Text = resManager.GetString("NOTIFY_NAME");

            // navigate to local resource        
            webBrowserNot.ObjectForScripting = this;        
            webBrowserNot.Navigate("res://" + AppDomain.CurrentDomain.FriendlyName + "/ah_notify.htm");
        }

        public void DisplayMsg(string strMsg, bool bType)
        {
            // Notify is called first so the window is shown before the script call is made.
            Notify(bType);
            webBrowserNot.Document.InvokeScript("displayMsg", new[] { strMsg });
        }

        public void InstallUpdate()
        {
            CloseWnd();
            ahAutoUpdate.parentForm.DisplayMessage(resManager.GetString("UPDATE_DOWNLOAD"));
            ahAutoUpdate.StartUpdate();
            ahAutoUpdate.parentForm.DisplayMessage("");
        }

        public void StartScan()
        {
            CloseWnd();

            ahAutoUpdate.parentForm.StartScan();
            ahAutoUpdate.parentForm.OpenMainWnd();
        }

        private void NotificationForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.ApplicationExitCall)
                return;

            // The close is cancelled, so CloseWnd and the window's close only fade the form out
            // and hide it.
            e.Cancel = true;
            bShowing = false;
            clock.Start();
        }

        private void Notify(bool bCenter)
        {
            Show();
            ShowNotification(bCenter);
        }

        public void CloseWnd()
        {
            Close();
        }

        /// <summary>
        /// Each tick moves Opacity by 0.1, so a full fade in either direction takes about ten ticks
        /// before the timer stops.
        /// </summary>
        private void clock_Tick(object sender, EventArgs e)
        {
            if (bShowing)
            {
                if (Opacity < 1.00)
                {
                    Opacity = Opacity + .1;
                }
                else
                {
                    clock.Stop();
                }
            }
            else
            {
                if (Opacity > 0.00)
                {
                    Opacity = Opacity - .1;
                }
                else
                {
                    clock.Stop();
                    Hide();
                }
            }
        }

        private void NotificationForm_Load(object sender, EventArgs e)
        {
            ShowNotification(false);
        }

        private void ShowNotification(bool bCenter)
        {
            if (!bCenter)
            {
                // The bottom-right position is taken from the working area's size, not its
                // location.
                this.Top = SystemInformation.WorkingArea.Size.Height - this.Size.Height;
                this.Left = SystemInformation.WorkingArea.Size.Width - this.Size.Width;
            }
            else
            {
                this.CenterToParent();
            }

            // Every show restarts the fade from fully transparent.
            Opacity = 0.00;
            bShowing = true;
            clock.Start();
        }

        private void webBrowserReg_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (webBrowserNot.Document != null && htmlDocLoaded == false)
            {
                htmlDoc = webBrowserNot.Document;
                htmlDoc.MouseDown += new HtmlElementEventHandler(htmlDoc_MouseDown);
                htmlDocLoaded = true;
            }

            // Runs on every completion, unlike the MouseDown hookup above.
            webBrowserNot.Document.Body.AttachEventHandler("onselectstart", SelectStart);
        }

        private void htmlDoc_MouseDown(object sender, HtmlElementEventArgs e)
        {
            // The top 50 pixels of the page act as a title bar.
            if (e.MousePosition.Y <= 50)
            {
                // Example: with Width 296, a click at X=280, Y=10 passes both tests (280 > 271 and
                // 10 < 25), so that top-right 25 by 25 square does not start a drag.
                if (e.MousePosition.X > this.Width - 25 && e.MousePosition.Y < 25)
                {
                    return;
                }

                // Sending a non-client button-down on the caption to base.WndProc starts the
                // system's window move.
                Message m = Message.Create(this.Handle, WM_NCLBUTTONDOWN, new IntPtr(HT_CAPTION), IntPtr.Zero);
                base.WndProc(ref m);
            }
        }

        private void SelectStart(object sender, EventArgs e)
        {
            var window = (mshtml.IHTMLWindow2)webBrowserNot.Document.Window.DomWindow;
            // Setting returnValue to false cancels the selectstart event, so page text cannot be
            // selected.
            window.@event.returnValue = false;
        }

        public void GoToBuy()
        {
            string strURL = "";

            // The resource string is a format string that gets strMainSite; if the formatted
            // result is empty, nothing is launched.
            strURL = string.Format(resManager.GetString("MENU_URL_BUYONLINE"), strMainSite);

            if (strURL != "")
            {
                System.Diagnostics.Process.Start(strURL);
            }
        }

        public void StartBrowser(string strURL)
        {
            System.Diagnostics.Process.Start(strURL);
        }

        private void NotificationForm_Paint(object sender, PaintEventArgs e)
        {
            ControlPaint.DrawBorder(e.Graphics, this.ClientRectangle, Color.DarkBlue, ButtonBorderStyle.Solid);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(NotificationForm));
            this.webBrowserNot = new WebBrowser();
            this.clock = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // webBrowserNot
            // 
            this.webBrowserNot.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.webBrowserNot.Location = new Point(3, 3);
            this.webBrowserNot.Margin = new Padding(0);
            this.webBrowserNot.MinimumSize = new Size(20, 20);
            this.webBrowserNot.Name = "webBrowserNot";
            this.webBrowserNot.ScriptErrorsSuppressed = true;
            this.webBrowserNot.ScrollBarsEnabled = false;
            this.webBrowserNot.Size = new Size(290, 144);
            this.webBrowserNot.TabIndex = 0;
            this.webBrowserNot.Url = new Uri("res://GardeVik.exe/notify", UriKind.Absolute);
            this.webBrowserNot.WebBrowserShortcutsEnabled = false;
            this.webBrowserNot.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.webBrowserReg_DocumentCompleted);
            // 
            // clock
            // 
            this.clock.Tick += new EventHandler(this.clock_Tick);
            // 
            // NotificationForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(296, 150);
            this.Controls.Add(this.webBrowserNot);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "NotificationForm";
            this.Load += new EventHandler(this.NotificationForm_Load);
            this.Paint += new PaintEventHandler(this.NotificationForm_Paint);
            this.FormClosing += new FormClosingEventHandler(this.NotificationForm_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
