namespace GardeVik
{
    partial class LicenseForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.WebBrowser webBrowserReg;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseForm));
            this.webBrowserReg = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowserReg
            // 
            this.webBrowserReg.AllowWebBrowserDrop = false;
            this.webBrowserReg.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.webBrowserReg.IsWebBrowserContextMenuEnabled = false;
            this.webBrowserReg.Location = new System.Drawing.Point(3, 3);
            this.webBrowserReg.Margin = new System.Windows.Forms.Padding(0);
            this.webBrowserReg.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowserReg.Name = "webBrowserReg";
            this.webBrowserReg.ScriptErrorsSuppressed = true;
            this.webBrowserReg.ScrollBarsEnabled = false;
            this.webBrowserReg.Size = new System.Drawing.Size(400, 348);
            this.webBrowserReg.TabIndex = 11;
            this.webBrowserReg.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowserReg_DocumentCompleted);
            // 
            // LicenseForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(406, 354);
            this.Controls.Add(this.webBrowserReg);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "LicenseForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GardeVik";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.LicenseForm_Paint);
            this.ResumeLayout(false);
        }
    }
}
