/*
 * Runs a tray-resident window whose whole interface is an embedded web page; the page's script
 * calls this form's public methods to list, run and report security checks that a service client
 * supplies for applications. The constructor takes a single-instance mutex, waits for the
 * service's mutex, loads the check list from the service, reads its settings from
 * HKLM\SOFTWARE\GardeVik and opens the main page. Scans, update checks and information checks each
 * run on their own BackgroundWorker, and the UI thread turns their progress codes into page script
 * calls or tray notifications. The scan fills an XML result document that GetResults reads under
 * the same lock. Hourly timers start the update and information checks and any scheduled scan, and
 * a one-minute timer calls the service's KeepAlive. Settings are read straight from the registry
 * but written through the service client's SetHKLMValue.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.Resources;
using System.Threading;
using System.Reflection;
using System.Globalization;
using System.Management;
using Microsoft.Win32;
using System.Security.Principal;

/// Included namespace
using GardeVik;

namespace GardeVik
{
    public class MainForm : Form
    {
        /// <summary>
        /// Sent together to WndProc by htmlDoc_MouseDown, these make a click on the page header
        /// count as a press on the title bar, so Windows drags the borderless window.
        /// </summary>
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int HT_CAPTION = 0x2;
        /// Variables
        private GardeVikServiceClient ahApps = new GardeVikServiceClient();
        private AutoUpdate ahAutoUpdate = new AutoUpdate();
        private InfoUpdate ahInfoUpdate = new InfoUpdate();
        /// <summary>
        /// One web client is shared by the auto-updater and the info updater (the constructor wires
        /// both), so a proxy set by SetProxySettings takes effect for both.
        /// </summary>
        private WebClientAH ahWebClient = new WebClientAH();

        /// <summary>
        /// Holds the scan, fix and restore flags for each check, built from checkList. Scan reads
        /// and writes these flags on the worker thread, while page calls such as SetScanStatus
        /// change them on the UI thread.
        /// </summary>
        private GardeVikSession checkSession;
        private HtmlDocument htmlDoc;

        /// <summary>
        /// Each worker is started only when IsBusy is false, so at most one run of each is in
        /// progress at a time.
        /// </summary>
        private BackgroundWorker scannerWorker = new BackgroundWorker();
        private BackgroundWorker updaterWorker = new BackgroundWorker();
        private BackgroundWorker infoWorker = new BackgroundWorker();
        NotificationForm notificationForm = new NotificationForm();

        /// Helper variables
        private XmlDocument xmlScanResults = new XmlDocument();
        private XmlDocument xmlFixResults = new XmlDocument();
        private XmlDocument xmlRestoreResults = new XmlDocument();
        /// <summary>
        /// Fetched once from the service in the constructor. GetCheckList, GetAppDetectedNum and
        /// the session all work from this same array.
        /// </summary>
        private SecurityCheck[] checkList;

        /// <summary>
        /// Still relative here; the constructor prefixes urlPath once. urlInfo gets the same
        /// prefix, put in front of the INFO_URL resource text.
        /// </summary>
        private string urlConfig = "/update/ah.update";
        private string urlInfo = "";
        /// <summary>
        /// Passed as the format argument into resource strings for the menu links, notifications
        /// and info images.
        /// </summary>
        private string strMainSite = "http://www.vendor.example";
        private string urlPath = PelbeRex.Properties.Settings.Default.urlPath;
        private bool htmlDocLoaded = false;
        /// <summary>
        /// Starts true, and CheckSettings sets it false when ah_startscan is "0". The page reads
        /// and sets it through GetStart and SetStart, and a due scheduled scan sets it true again.
        /// </summary>
        private bool bScanNow = true;
        /// <summary>
        /// Set by Cancel on the UI thread and cleared at the start of each Scan.
        /// </summary>
        private bool bScanCancelled = false;
        /// <summary>
        /// Cleared by Scan when a check of a detected application is left unselected; only a full
        /// scan writes the counts to the registry.
        /// </summary>
        private bool bFullScan = true;
        /// <summary>
        /// True while the window is hidden to the tray through CloseWnd; a finished scan then shows
        /// a notification.
        /// </summary>
        private bool bClosed = false;
        private bool bLoaded = false;
        private bool bInit = false;
        /// <summary>
        /// Scan interval in seconds, from SetScanFrequency; 0 means no schedule, and the scan timer
        /// then only reminds after seven days.
        /// </summary>
        private int scanFreq;
        /// <summary>
        /// The UI culture chosen at start-up or by SetLanguage; each worker copies it onto its own
        /// thread before doing work.
        /// </summary>
        private CultureInfo currentCI = System.Threading.Thread.CurrentThread.CurrentUICulture;

        private MouseFilter mouseFilter;
        /// <summary>
        /// A percentage from 0 to 100, written by the scan worker and read by the page through
        /// GetProgress.
        /// </summary>
        private int scanPercent = 0;
        private int scanNumbers = 0;
        /// <summary>
        /// Distinct application names that had at least one warning in the last scan;
        /// SetSecurityLevel stores its Count as ah_badapps.
        /// </summary>
        private ArrayList badAppList = new ArrayList();
        /// <summary>
        /// Pause in milliseconds after each check in Scan.
        /// </summary>
        private int iWait = 400;
        /// <summary>
        /// 0 means no warning, 1 means warnings that need no manual update, and 2 means at least
        /// one warning needs a manual update. Scan resets it and only raises it.
        /// </summary>
        private int secLevel = 0;
        private int iTotalAppChecks = 0;
        private int iTotalSecChecks = 0;

        /// <summary>
        /// The Global\ prefix puts these named mutexes in the global namespace, so they are seen
        /// across user sessions.
        /// </summary>
        private string ahMutexServiceName = "Global\\GardeVikServiceFree_Lock";
        private string ahMutexName = "Global\\GardeVik_Lock";
        private Mutex ahMutex;
        private Mutex ahMutexService;
        public ResourceManager resManager;
        /// <summary>
        /// The last text sent to the page's displayMsg, so GetLastInfoMsg can give it back after
        /// the page reloads.
        /// </summary>
        private string strInfoMsg = "";

        private string strAppData = "";
        private string strUserProfile = "";
        private string strWinDir = "";
        private string strProgramFiles = "";
        private string strCommonProgramFiles = "";
        private string strSID = "";
        public bool bResize = false;
        public Cursor lastCursor = Cursors.Default;
        public Point SizeOffset = Point.Empty;

        /// <summary>
        /// The order of steps matters: SetEnv must reach the service before GetCheckList, checkList
        /// must exist before the session is built, and the tray menu is enabled only after the
        /// service calls succeed.
        /// </summary>
        public MainForm()
        {
            // Created with initial ownership on the UI thread. Mutex ownership is tied to the
            // thread, so ReleaseMutex must also run on the UI thread, as both exit paths do. A copy
            // that does not get ownership finds another one running and exits, as Program does.
            ahMutex = new Mutex(true, ahMutexName, out bool bMutexOwned);
            if (!bMutexOwned)
            {
                Environment.Exit(0);
            }

            /// Initialize main object
            InitializeComponent();
            InitializeBackgoundWorker();
            // Overrides the designer's text for both the tray tooltip and the window title.
            notifyAHIcon.Text = "PelbeRex";
            this.Text = "PelbeRex";
            mouseFilter = new MouseFilter(this);

            // Pixels of exactly this color are drawn transparent. MaximizeWnd clears the key and
            // NormalWnd sets it again.
            TransparencyKey = Color.FromArgb(139, 0, 139);
            webBrowserAH.AllowWebBrowserDrop = false;
            ahAutoUpdate.parentForm = this;
            notificationForm.ahAutoUpdate = ahAutoUpdate;
            notificationForm.strMainSite = strMainSite;
            // An empty result, when the key or value is missing, falls back to the OS UI language
            // in upper case, e.g. a French UI gives "FR". CultureInfo accepts this because culture
            // names ignore case. A name it rejects leaves the culture unchanged, since
            // SetCurrentLanguage swallows the ArgumentException.
            string strLang = GetLanguage();

            if (strLang != "")
            {
                SetCurrentLanguage(strLang);
            }
            else
            {
                SetCurrentLanguage(currentCI.TwoLetterISOLanguageName.ToUpper());
            }

            /// Load resources
            resManager = new ResourceManager("PelbeRex.Resources", Assembly.GetExecutingAssembly());
            // These per-user folders are read in this process and handed to the service in SetEnv
            // below, together with the user's SID.
            strAppData = Environment.GetEnvironmentVariable("APPDATA");
            strUserProfile = Environment.GetEnvironmentVariable("USERPROFILE");
            strWinDir = Environment.GetEnvironmentVariable("WINDIR");
            strProgramFiles = Environment.GetEnvironmentVariable("ProgramFiles");
            strCommonProgramFiles = Environment.GetEnvironmentVariable("CommonProgramFiles");

            WindowsIdentity wi = WindowsIdentity.GetCurrent();
            if (wi != null)
            {
                try
                {
                    strSID = wi.User.ToString();
                }
                catch (NotImplementedException)
                {
                    // No SIDs on this platform: strSID stays empty, and the engine reads the
                    // user's values at the root of HKEY_USERS.
                }
            }

            /// Check mutex service
            for (int i = 0; i < 10; i++)
            {
                // Up to ten tries, with a 30-second sleep after each failed open, the last one
                // included. The UI thread can therefore block here for up to 300 s before it goes
                // on either way. UnauthorizedAccessException shows the mutex exists without these
                // rights, so waiting stops at once.
                try
                {
                    ahMutexService = Mutex.OpenExisting(ahMutexServiceName);
                    if (ahMutexService != null)
                    {
                        break;
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    break;
                }
                catch (WaitHandleCannotBeOpenedException)
                {
                }
                Thread.Sleep(30000);
            }

            /// Check service
            try
            {
                /// Init service
                ahApps.SetEnv(strAppData, strUserProfile, strWinDir, strProgramFiles, strCommonProgramFiles, strSID);
                // Any exception from these four service calls shows SERVICE_ERROR, releases the
                // single-instance mutex on this thread and ends the process.
                checkList = ahApps.GetCheckList();
                iTotalAppChecks = ahApps.GetTotalApp();
                iTotalSecChecks = ahApps.GetSecChecksNum();
            }
            catch
            {
                MessageBox.Show(resManager.GetString("SERVICE_ERROR"), "GardeVik", MessageBoxButtons.OK, MessageBoxIcon.Error);
                ahMutex.ReleaseMutex();
                Environment.Exit(0);
            }

            // The prefix is added here only, so the URLs are right only once the constructor has
            // run.
            urlConfig = urlPath + urlConfig;
            urlInfo = urlPath + resManager.GetString("INFO_URL");
            // First-run defaults are written before the menu texts are set from the resources in
            // the current UI culture.
            SetDefaultSettings();
            SetItemMenuLang();
            /// End of init

            webBrowserAH.ObjectForScripting = this;
            ahAutoUpdate.webClient = ahWebClient;
            ahAutoUpdate.ahApps = ahApps;
            ahInfoUpdate.webClient = ahWebClient;
            // The designer creates these items disabled, so the tray menu works only after the
            // service has answered.
            openToolStripMenuItem.Enabled = true;
            updateToolStripMenuItem.Enabled = true;
            buyOnlineToolStripMenuItem.Enabled = true;
            webSiteToolStripMenuItem.Enabled = true;
            onlineHelpToolStripMenuItem.Enabled = true;
            exitToolStripMenuItem.Enabled = true;
            // The tray double-click handler checks this flag, so it does nothing until
            // initialization is done.
            bInit = true;

            /// Check scan settings
            checkSession = new GardeVikSession(checkList);
            CheckSettings();
            checkSession.SetAllScanStatus(true);
            SetScanFrequency();

            try
            {
                webBrowserAH.Navigate("res://" + AppDomain.CurrentDomain.FriendlyName + "/" + "ah_main.htm");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// WS_EX_COMPOSITED makes Windows paint the form and its children double-buffered, from the
        /// bottom up, which cuts flicker in the borderless window.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x02000000;	// WS_EX_COMPOSITED 
                return cp;
            }
        }

        /// <summary>
        /// The page reads this to choose free-version content.
        /// </summary>
        public string GetVersionType()
        {
            return "VERSION_FREE";
        }

        /// <summary>
        /// The scanner and updater each get DoWork, ProgressChanged and RunWorkerCompleted
        /// handlers. The info worker has no completion handler, so its errors go unreported.
        /// </summary>
        private void InitializeBackgoundWorker()
        {
            /// Init application checker
            scannerWorker.DoWork += new DoWorkEventHandler(scannerWorker_DoWork);
            scannerWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(scannerWorker_RunWorkerCompleted);
            scannerWorker.ProgressChanged += new ProgressChangedEventHandler(scannerWorker_ProgressChanged);
            scannerWorker.WorkerReportsProgress = true;
            scannerWorker.WorkerSupportsCancellation = true;

            /// Init software updater
            updaterWorker.DoWork += new DoWorkEventHandler(updaterWorker_DoWork);
            updaterWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(updaterWorker_RunWorkerCompleted);
            updaterWorker.ProgressChanged += new ProgressChangedEventHandler(updaterWorker_ProgressChanged);
            updaterWorker.WorkerReportsProgress = true;
            updaterWorker.WorkerSupportsCancellation = true;

            /// Init info updater
            infoWorker.DoWork += new DoWorkEventHandler(infoWorker_DoWork);
            infoWorker.ProgressChanged += new ProgressChangedEventHandler(infoWorker_ProgressChanged);
            infoWorker.WorkerReportsProgress = true;
            infoWorker.WorkerSupportsCancellation = true;
        }

        // Backgroundworker for scanning applicatioin
        private void Scan(BackgroundWorker bgWorker)
        {
            // Runs on the scanner worker thread. Each selected check goes to the service in
            // session order, and its result is grouped under its application in xmlScanResults.
            // The number of selected checks is the denominator for scanPercent.
            int iTotalTests = checkSession.GetAllSelectedChecks();            
            bool bFoundApp = false;
            bool bWsceError = false;
            bScanCancelled = false;
            bFullScan = true;
            badAppList.Clear();
            secLevel = 0;
            scanNumbers = 0;
            /// Create scan XML result
            XmlElement xmlRoot;
            // The page reads the results on the UI thread (GetResults) while the scan writes them
            // here, so both hold the document's lock.
            lock (xmlScanResults)
            {
                // Clears the last run's results, so the page sees an empty SecurityChecks root
                // until the first check finishes.
                xmlScanResults.RemoveAll();
                xmlRoot = xmlScanResults.CreateElement("SecurityChecks");
                xmlScanResults.AppendChild(xmlRoot);
            }
            GardeVikSessionCheck selCheck;
            SecurityCheck scanCheck;
            XmlElement xmlChild;
            XmlNodeList nodeList;
            XmlElement xmlNew;

            // Cancellation is tested only between checks, so a StartCheck call already running
            // finishes first. An unselected check is skipped, and if its application was detected
            // the scan no longer counts as full.
            foreach (GardeVikSessionCheck selectedCheck in checkSession.checkList)
            {
                selCheck = selectedCheck;
                if (bgWorker.CancellationPending)
                {
                    break;
                }
                if (!selCheck.scanChecked)
                {
                    if (selCheck.appDetected)
                    {
                        bFullScan = false;
                    }
                    continue;
                }
                // A synchronous service call on the worker thread. A null result or sERROR status
                // leaves no result element, but the check still counts toward progress below.
                scanCheck = ahApps.StartCheck(selCheck.appID, selCheck.secID);
                if (scanCheck == null)
                {
                    bWsceError = true;
                }
                else if (scanCheck.checkGetStatus == scanCheck.sERROR)
                {
                    bWsceError = true;
                }
                lock (xmlScanResults)
                {
                    if (!bWsceError)
                    {
                        xmlChild = xmlScanResults.CreateElement("SecurityCheck");
                        xmlChild.SetAttribute("name", scanCheck.checkName);
                        xmlChild.SetAttribute("id", Convert.ToString(scanCheck.checkID));
                        xmlChild.SetAttribute("result", scanCheck.checkGetResult);
                        xmlChild.SetAttribute("msg", scanCheck.checkGetMsg);
                        if (scanCheck.checkGetStatus == scanCheck.sERROR)
                        {
                            xmlChild.SetAttribute("info", "ERROR");
                            selCheck.fixChecked = false;
                        }
                        // Information and error results clear the fix flag, so GetResults shows
                        // them unticked.
                        if (scanCheck.checkGetStatus == scanCheck.sINFO)
                        {
                            xmlChild.SetAttribute("info", "INFORMATION");
                            selCheck.fixChecked = false;
                        }
                        // Warnings tick the fix flag, add the application name once, and raise
                        // secLevel. Example: an automatic-update warning then a manual one gives 1
                        // and then 2; the reverse order gives 2 and keeps 2.
                        if (scanCheck.checkGetStatus == scanCheck.sWARN)
                        {
                            xmlChild.SetAttribute("info", "WARNING");
                            selCheck.fixChecked = true;
                            if (badAppList.IndexOf(scanCheck.appName) == -1)
                            {
                                badAppList.Add(scanCheck.appName);
                            }
                            if ((scanCheck.updateManual == true))
                            {
                                secLevel = 2;
                            }
                            else if (secLevel != 2)
                            {
                                secLevel = 1;
                            }                        
                        }
                        // Matches the Application element by id, and break stops after the first
                        // match. Warnings are put first, so each application lists its newest
                        // warning on top: INFO, then WARN1, then WARN2 ends up as WARN2, WARN1,
                        // INFO.
                        nodeList = xmlRoot.GetElementsByTagName("Application");
                        foreach (XmlElement xmlIndex in nodeList)
                        {
                            if (xmlIndex.GetAttribute("id") == Convert.ToString(scanCheck.appID))
                            {
                                bFoundApp = true;
                                if (xmlIndex.FirstChild != null)
                                {
                                    if (xmlChild.GetAttribute("info") == "WARNING")
                                    {
                                        xmlIndex.InsertBefore(xmlChild, xmlIndex.FirstChild);
                                        break;
                                    }
                                    else
                                    {
                                        xmlIndex.AppendChild(xmlChild);
                                        break;
                                    }
                                }
                                else
                                {
                                    xmlIndex.AppendChild(xmlChild);
                                    break;
                                }
                            }
                        }                    
                        // The first result for an application creates its Application element with
                        // the result as its only child.
                        if (!bFoundApp)
                        {
                            xmlNew = xmlScanResults.CreateElement("Application");
                            xmlNew.SetAttribute("name", scanCheck.appName);
                            xmlNew.SetAttribute("id", Convert.ToString(scanCheck.appID));
                            xmlNew.AppendChild(xmlChild);
                            xmlRoot.AppendChild(xmlNew);
                        }
                    }
                }
                // These flags are reset for each check, so one failed or regrouped check does not
                // carry over to the next.
                bFoundApp = false;
                bWsceError = false;
                scanNumbers++;
                // Integer division: with 8 selected checks, the third one gives 300 / 8 = 37.
                scanPercent = scanNumbers * 100 / iTotalTests;
                // The value 1 is a signal, not a percentage; the UI-thread handler reads it as
                // "results changed" and leaves the real percentage to GetProgress.
                bgWorker.ReportProgress(1);
                // Holds the worker for iWait ms between checks, so the progress on the page moves
                // in visible steps.
                Thread.Sleep(iWait);
            }
        }

        // Backgroundworker for fixing application
        private void Fix(BackgroundWorker bgWorker)
        {
        }

        private void Restore(BackgroundWorker bgWorker)
        {
        }

        /// <summary>
        /// The argument picks the job, and only 1 (a scan) is handled. Setting Cancel lets
        /// RunWorkerCompleted see Cancelled when a cancel request came in during the scan.
        /// </summary>
        private void scannerWorker_DoWork(object objSender, DoWorkEventArgs bgArg)
        {
            // Thread-pool threads do not take the UI thread's culture, so it is copied here for
            // code that runs on this worker.
            System.Threading.Thread.CurrentThread.CurrentUICulture = currentCI;
            /// Initiliaze variables
            scanPercent = 0;
            scanNumbers = 0;
            BackgroundWorker bgWorker = objSender as BackgroundWorker;
            int iTodo = (int)bgArg.Argument;

            if (iTodo == 1)
            {
                Scan(bgWorker);
                bgArg.Cancel = bgWorker.CancellationPending;
            }
        }

        /// <summary>
        /// Writes the bad-application count and level through the service. Failures are swallowed,
        /// which leaves the last stored values.
        /// </summary>
        private void SetSecurityLevel()
        {
            try
            {
                ahApps.SetHKLMValue(@"SOFTWARE\GardeVik", "ah_badapps", badAppList.Count);
                ahApps.SetHKLMValue(@"SOFTWARE\GardeVik", "ah_seclevel", secLevel);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The page sets this flag, and GetStart gives it back. This form's own code only changes
        /// it in CheckSettings and in the scan timer.
        /// </summary>
        public void SetStart(bool bStatus)
        {
            bScanNow = bStatus;
        }

        public bool GetStart()
        {
            return bScanNow;
        }

        /// <summary>
        /// Does nothing while an update check is already running.
        /// </summary>
        public void StartUpdate()
        {
            if (!updaterWorker.IsBusy)
            {
                updaterWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on the UI thread. An error only brings back a minimized window, and a cancel only
        /// shows SCAN_CANCEL. A normal end records the time, which the schedule counts from.
        /// </summary>
        private void scannerWorker_RunWorkerCompleted(object objSender,
                                                    RunWorkerCompletedEventArgs bgArg)
        {
            if (bgArg.Error != null)
            {
                if (WindowState == FormWindowState.Minimized)
                {
                    WindowState = FormWindowState.Normal;
                }
            }
            else if (bgArg.Cancelled)
            {
                DisplayMessage(resManager.GetString("SCAN_CANCEL"));
            }
            else
            {
                /// Update info
                DisplayMessage(resManager.GetString("SCAN_END"));
                /// Update Windows registry
                if (!bScanCancelled)
                {
                    // A Cancel that comes after DoWork has ended still arrives in this branch.
                    // bScanCancelled keeps its counts out of the registry, and bFullScan does the
                    // same when a detected application was left out of the scan.
                    if (bFullScan)
                    {
                        SetSecurityLevel();
                    }
                }
                // Runs on every normal completion, partial scans included, so the next scheduled
                // scan counts from here.
                SetLastScan();
                // The window is hidden in the tray, so the result is shown as a notification.
                if (bClosed)
                {
                    notificationForm.Show();
                    notificationForm.DisplayMsg(resManager.GetString("SCAN_END_2"), false);
                }
                // A minimized window is restored and switched to the results page.
                if (WindowState == FormWindowState.Minimized)
                {
                    WindowState = FormWindowState.Normal;
                    webBrowserAH.Navigate("res://" + AppDomain.CurrentDomain.FriendlyName + "/" + "ah_scan.htm");
                    /// Update web pages scripts
                }             
            }
        }

        /// <summary>
        /// Runs on the UI thread. Code 1 shows the progress text and calls the page's
        /// updateResults, which can then read GetResults and GetProgress.
        /// </summary>
        private void scannerWorker_ProgressChanged(object objSender,
                                                    ProgressChangedEventArgs bgArg)
        {
            int iProg = Convert.ToInt32(bgArg.ProgressPercentage);
            if (iProg == 1)
            {
                DisplayMessage(resManager.GetString("SCAN_PROGRESS"));
                HtmlDocument scanDoc = webBrowserAH.Document;
                scanDoc.InvokeScript("updateResults", new object[] { "1" });
            }
        }

        /// <summary>
        /// Reports 1 when the info URL cannot be set up (the handler ignores it) and 2 when new
        /// information is there, which the handler shows from ahInfoUpdate.strInfo.
        /// </summary>
        private void infoWorker_DoWork(object objSender, DoWorkEventArgs bgArg)
        {
            /// Check for information update
            System.Threading.Thread.CurrentThread.CurrentUICulture = currentCI;
            BackgroundWorker bgWorker = objSender as BackgroundWorker;
            if (!ahInfoUpdate.SetURLConfig(urlInfo))
            {
                bgWorker.ReportProgress(1);
                return;
            }
            if (ahInfoUpdate.GetInformation())
            {
                bgWorker.ReportProgress(2);
            }
        }

        private void infoWorker_ProgressChanged(object objSender, ProgressChangedEventArgs bgArg)
        {
            int iProg = Convert.ToInt32(bgArg.ProgressPercentage);
            if (iProg == 1)
            {
            }
            else if (iProg == 2)
            {
                notificationForm.DisplayMsg(ahInfoUpdate.strInfo, false);
            }
        }

        /// <summary>
        /// Progress codes: 0 started, 1 config could not be loaded, 2 already up to date, 3 update
        /// available, 4 expiry warning (the check goes on), 5 expired (the check stops).
        /// CheckExpDate's 1 and 2 choose codes 4 and 5.
        /// </summary>
        private void updaterWorker_DoWork(object objSender, DoWorkEventArgs bgArg)
        {
            /// Check for software update
            string strFileVersion = "";
            int iResult = 0;
            int iExpResult = 0;
            System.Threading.Thread.CurrentThread.CurrentUICulture = currentCI;
            BackgroundWorker bgWorker = objSender as BackgroundWorker;
            iExpResult = CheckExpDate();
            if (iExpResult == 1)
            {
                bgWorker.ReportProgress(4);
            }
            else if (iExpResult == 2)
            {
                bgWorker.ReportProgress(5);
                return;
            }
            bgWorker.ReportProgress(0);

            if (!ahAutoUpdate.SetURLConfig(urlConfig))
            {
                bgWorker.ReportProgress(1);
                return;
            }

            // The current assembly version is compared with the one in the update config loaded by
            // SetURLConfig.
            strFileVersion = GetVersion();
            SetExpDate();
            // A result other than 1 or 2 reports nothing more, so the page keeps showing the
            // UPDATE_START text.
            iResult = ahAutoUpdate.CheckVersion(strFileVersion);
            /// Update not available
            if (iResult == 2)
            {
                bgWorker.ReportProgress(2);
                return;
            }
            else if (iResult == 1)
            {
                bgWorker.ReportProgress(3);
            }
        }

        /// <summary>
        /// Maps the updater's codes to page messages or tray notifications; codes 3 to 5 put
        /// strMainSite into the resource text.
        /// </summary>
        private void updaterWorker_ProgressChanged(object objSender, ProgressChangedEventArgs bgArg)
        {
            int iProg = Convert.ToInt32(bgArg.ProgressPercentage);
            if (iProg == 0)
            {
                DisplayMessage(resManager.GetString("UPDATE_START"));
            }
            else if (iProg == 1)
            {
                DisplayMessage("");
            }
            else if (iProg == 2)
            {
                DisplayMessage(resManager.GetString("UPDATE_OK"));
            }
            else if (iProg == 3)
            {
                notificationForm.DisplayMsg(string.Format(resManager.GetString("UPDATE_AVAILABLE_FREE"), strMainSite), false);
            }
            else if (iProg == 4)
            {
                notificationForm.DisplayMsg(string.Format(resManager.GetString("EXPIR_ALERT"), strMainSite), false);
            }
            else if (iProg == 5)
            {
                DisplayMessage("");
                notificationForm.DisplayMsg(string.Format(resManager.GetString("EXPIRED_ALERT"), strMainSite), false);
            }
            else if (iProg == 6)
            {
                DisplayMessage("");
            }
        }

        /// <summary>
        /// Errors and cancels clear the page message; a normal end leaves the last message the
        /// progress handler set.
        /// </summary>
        private void updaterWorker_RunWorkerCompleted(object objSender, RunWorkerCompletedEventArgs bgArg)
        {
            if (bgArg.Error != null)
            {
                DisplayMessage("");
            }
            else if (bgArg.Cancelled)
            {
                DisplayMessage("");
            }
        }

        /// <summary>
        /// Takes a resource key rather than text; the lookup uses the UI thread's current culture.
        /// </summary>
        public void DisplayInfoNot(string strInfo)
        {
            notificationForm.DisplayMsg(resManager.GetString(strInfo), true);
        }

        /// <summary>
        /// Builds a new XML document of every check, grouped by application, with a checked
        /// attribute from the session. An application is checked or detected if any of its checks
        /// is, because later checks can only set these attributes to True.
        /// </summary>
        public string GetCheckList()
        {
            bool bFoundApp = false;
            bool bScanStatus;
            XmlDocument mainXml = new XmlDocument();
            XmlElement mainRoot = mainXml.CreateElement("SecurityChecks");
            mainXml.AppendChild(mainRoot);
            XmlElement mainNew;
            XmlElement mainChild;
            XmlNodeList nodeList;

            foreach (SecurityCheck secCheck in checkList)
            {
                bScanStatus = checkSession.GetScanStatus(secCheck.appID, secCheck.checkID);
                mainChild = mainXml.CreateElement("SecurityCheck");
                mainChild.SetAttribute("name", secCheck.checkName);
                mainChild.SetAttribute("id", Convert.ToString(secCheck.checkID));
                mainChild.SetAttribute("checked", Convert.ToString(bScanStatus));

                nodeList = mainRoot.GetElementsByTagName("Application");
                foreach (XmlElement xmlIndex in nodeList)
                {
                    if (xmlIndex.GetAttribute("id") == Convert.ToString(secCheck.appID))
                    {
                        if (secCheck.appDetected)
                        {
                            // Written only when true, so one detected check is enough to mark its
                            // application, whatever its first check said.
                            xmlIndex.SetAttribute("detected", Convert.ToString(secCheck.appDetected));
                        }                        
                        bFoundApp = true;
                        xmlIndex.AppendChild(mainChild);
                        if (bScanStatus)
                        {
                            xmlIndex.SetAttribute("checked", "True");
                        }
                        break;
                    }
                }
                if (!bFoundApp)
                {
                    mainNew = mainXml.CreateElement("Application");
                    mainNew.SetAttribute("name", secCheck.appName);
                    mainNew.SetAttribute("id", Convert.ToString(secCheck.appID));
                    mainNew.SetAttribute("detected", Convert.ToString(secCheck.appDetected));
                    mainNew.SetAttribute("checked", Convert.ToString(bScanStatus));
                    mainNew.AppendChild(mainChild);
                    mainRoot.AppendChild(mainNew);
                }
                bFoundApp = false;
            }
            return mainXml.OuterXml;
        }

        // Get security check result
        public string GetResults(int iType)
        {
            // Only type 1 is handled; any other value gives an empty string. The lock keeps a
            // running scan from changing the document while it is read and changed.
            string strResult = "";
            /// Get scan results
            lock (xmlScanResults)
            {
                if (iType == 1)
                {
                    XmlNodeList listResult = xmlScanResults.GetElementsByTagName("SecurityChecks");
                    XmlElement xmlCheckResult;
                    XmlElement xmlResult;
                    bool bAppChecked;
                    string appID;
                    string checkID;
                    bool bScanStatus;
                    /// Check fix status
                    if (listResult.Count > 0)
                    {
                        XmlNodeList childResult = listResult[0].ChildNodes;
                        foreach (XmlElement xmlResultApp in childResult)
                        {                    
                            bAppChecked = false;                    
                            appID = xmlResultApp.GetAttribute("id");
                            XmlNodeList childResultCheck = xmlResultApp.ChildNodes;
                            foreach (XmlElement xmlResultCheck in xmlResultApp)
                            {
                                checkID = xmlResultCheck.GetAttribute("id");
                                // The ids were written by Scan with Convert.ToString of ints, so
                                // int.Parse reads them back exactly.
                                bScanStatus = checkSession.GetFixStatus(int.Parse(appID), int.Parse(checkID));
                                xmlResultCheck.SetAttribute("checked", Convert.ToString(bScanStatus));
                                if (bScanStatus)
                                {
                                    bAppChecked = true;
                                }
                            }                    
                            // An application is ticked when at least one of its results is ticked
                            // for fixing.
                            xmlResultApp.SetAttribute("checked", Convert.ToString(bAppChecked));
                        }
                    }
                    // The checked attributes stay on the shared document until the next scan
                    // clears it.
                    strResult = xmlScanResults.OuterXml;
                }            
            }
            return strResult;
        }

        // Public method to start scan
        public bool StartScan()
        {
            /// Update GUI
            if (!scannerWorker.IsBusy)
            {
                // The argument 1 selects Scan in scannerWorker_DoWork. It returns false when a
                // scan is already running.
                scannerWorker.RunWorkerAsync(1);
                return true;
            }
            else
            {
                return false;
            }
        }

        // Public method to start fix
        public bool StartFix()
        {
            return false;
        }

        // Public method to start restore
        public bool StartRestore()
        {
            return false;
        }

        // Public method to cancel
        public void Cancel()
        {
            // The flag is set before CancelAsync, so even a scan that has just ended is kept out
            // of the registry counts.
            bScanCancelled = true;
            scannerWorker.CancelAsync();
        }

        /// <summary>
        /// Scan, restore and fix flags are set together, so a check chosen for scanning is also
        /// chosen for fixing and restoring.
        /// </summary>
        public void SetScanStatus(int appID, int checkID, bool bStatus)
        {
            checkSession.SetScanStatus(appID, checkID, bStatus);
            checkSession.SetRestoreStatus(appID, checkID, bStatus);
            checkSession.SetFixStatus(appID, checkID, bStatus);
        }

        public void SetFixStatus(int appID, int checkID, bool bStatus)
        {
        }

        public void SetRestoreStatus(int appID, int checkID, bool bStatus)
        {
        }

        public void MinimizeWnd()
        {
            this.WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// The border style is made sizable only for the change to Maximized and then set back to
        /// none. Clearing TransparencyKey shows the magenta pixels while maximized.
        /// </summary>
        public void MaximizeWnd()
        {
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.WindowState = FormWindowState.Maximized;
            this.FormBorderStyle = FormBorderStyle.None;
            this.TransparencyKey = Color.Empty;
        }

        /// <summary>
        /// Restores the color key that MaximizeWnd cleared.
        /// </summary>
        public void NormalWnd()
        {
            this.WindowState = FormWindowState.Normal;
            this.TransparencyKey = Color.FromArgb(139, 0, 139);
        }

        /// <summary>
        /// Hides to the tray instead of closing. Normal state is set first, so the window is not
        /// minimized when it is shown again.
        /// </summary>
        public void CloseWnd()
        {
            this.WindowState = FormWindowState.Normal;
            bClosed = true;
            this.Hide();
        }

        /// <summary>
        /// Checks the port, stores all proxy values through the service, then applies or removes
        /// the proxy on the shared web client. The result is shown in a message box and returned to
        /// the page.
        /// </summary>
        public bool SetProxySettings(bool bEnabled, string strAddress, string strPort, string strUsername, string strPassword)
        {
            int iPort = 0;
            try
            {
                // Non-numeric text and numbers beyond Int32 end here. A null port converts to 0 and
                // fails the range check below.
                iPort = Convert.ToInt32(strPort);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                DisplayInfo("SETTINGS_PROXY_ERROR_2");
                return false;
            }
            // Ports outside 1..65535 are refused, including the 0 that a null port gives.
            if (iPort < 1 || iPort > 65535)
            {
                DisplayInfo("SETTINGS_PROXY_ERROR_2");
                return false;
            }
            // Null values from the page are stored as empty strings, since the registry writes and
            // SetProxy get strings.
            if (strAddress == null)
            {
                strAddress = "";
            }
            if (strUsername == null)
            {
                strUsername = "";
            }
            if (strPassword == null)
            {
                strPassword = "";
            }                
            try
            {
                // Address, port, user and password are stored even when the proxy is disabled, so
                // they are still there the next time it is enabled.
                ahApps.SetHKLMValue(@"SOFTWARE\GardeVik", "proxy_add", strAddress);
                ahApps.SetHKLMValue(@"SOFTWARE\GardeVik", "proxy_port", iPort);
                ahApps.SetHKLMValue(@"SOFTWARE\GardeVik", "proxy_user", strUsername);
                // The registry gets the ProtectPassword form, while the live web client below gets
                // the password as entered.
                ahApps.SetHKLMValue(@"SOFTWARE\GardeVik", "proxy_pwd", WebClientAH.ProtectPassword(strPassword));
                if (bEnabled)
                {
                    ahApps.SetHKLMValue(@"SOFTWARE\GardeVik", "proxy_enabled", 1);
                    ahWebClient.SetProxy(strAddress, iPort, strUsername, strPassword);
                }
                else
                {
                    ahApps.SetHKLMValue(@"SOFTWARE\GardeVik", "proxy_enabled", 0);
                    ahWebClient.UnsetProxy();
                }                
            }
            catch
            {
                DisplayInfo("SETTINGS_PROXY_ERROR_1");
                return false;
            }
            DisplayInfo("SETTINGS_PROXY_OK");
            return true;
        }

        /// <summary>
        /// Returns "enabled|address|port|user|password", e.g. "0||8080||" when the key exists but
        /// no proxy values are set, and an empty string when the key is missing. The stored
        /// password is passed through UnprotectPassword first.
        /// </summary>
        public string GetProxySettings()
        {
            string strSettings = "";

            RegistryKey tmpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GardeVik");
            if (tmpKey is null)
            {             
                return strSettings;
            }
            strSettings += Convert.ToString((int)tmpKey.GetValue("proxy_enabled", 0)) + "|";
            strSettings += (string)tmpKey.GetValue("proxy_add", "") + "|";
            strSettings += Convert.ToString((int)tmpKey.GetValue("proxy_port", 8080)) + "|";
            strSettings += (string)tmpKey.GetValue("proxy_user", "") + "|";
            strSettings += WebClientAH.UnprotectPassword((string)tmpKey.GetValue("proxy_pwd", ""));
            return strSettings;
        }

        /// <summary>
        /// Does nothing, and leaves strInfoMsg unchanged, while no page is loaded. Errors from the
        /// page's script are swallowed.
        /// </summary>
        public void DisplayMessage(string strMsg)
        {
            /// Set current message
            try
            {
                if (webBrowserAH.Document != null)
                {
                    strInfoMsg = strMsg;
                    webBrowserAH.Document.InvokeScript("displayMsg", new object[] { strMsg });
                }
            }
            catch (Exception)
            {
            }
        }

        public string GetLastInfoMsg()
        {
            return strInfoMsg;
        }

        /// <summary>
        /// The AH_MAIN_INFO_IMG resource is formatted with strMainSite as both {0} and {1}.
        /// </summary>
        public string GetImgInfo()
        {
            /// Get images for information display
            string strXup = "";
            strXup = string.Format(GetXmlPage("AH_MAIN_INFO_IMG"), strMainSite, strMainSite);
            return strXup;
        }

        /// <summary>
        /// Takes a resource key and shows the localized text in a modal box on the calling thread.
        /// </summary>
        public void DisplayInfo(string strMsg)
        {
            /// Display message box in popup
            MessageBox.Show(resManager.GetString(strMsg), "GardeVik", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Unlike the tray menu's Open, this also reloads the results page.
        /// </summary>
        public void OpenMainWnd()
        {
            /// Open main window from system tray
            this.Show();
            bClosed = false;
            this.WindowState = FormWindowState.Normal;
            webBrowserAH.Navigate("res://" + AppDomain.CurrentDomain.FriendlyName + "/" + "ah_scan.htm");
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            /// Open main window from system tray
            this.Show();
            bClosed = false;
            this.WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// For an ApplicationExit call, Task Manager or a Windows shutdown, the tray icon is
        /// cleared and the process is killed right away. Other close reasons are not handled here.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            /// Kill thread if windows shutdown
            if ((e.CloseReason == CloseReason.ApplicationExitCall))
            {
                notifyAHIcon.Icon = null;
                Process.GetCurrentProcess().Kill();
            }
            else if ((e.CloseReason == CloseReason.TaskManagerClosing))
            {
                notifyAHIcon.Icon = null;
                Process.GetCurrentProcess().Kill();
            }
            else if ((e.CloseReason == CloseReason.WindowsShutDown))
            {
                notifyAHIcon.Icon = null;
                Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Releases the mutex on the UI thread, where the constructor acquired it, before the
        /// process exits.
        /// </summary>
        private void ExitMenu_Click(object sender, EventArgs e)
        {
            ahMutex.ReleaseMutex();
            this.notifyAHIcon.Icon = null;
            Environment.Exit(0);
        }

        /// <summary>
        /// Ignored until bInit is set at the end of the constructor.
        /// </summary>
        private void notifyAHIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (bInit)
            {
                /// Open mainform on double mouse click on system tray
                this.Show();
                bClosed = false;
                this.WindowState = FormWindowState.Normal;
            }
        }

        /// <summary>
        /// The onselectstart handler is attached to the body on every completion, while the mouse
        /// handlers are attached once per new document.
        /// </summary>
        private void webBrowserAH_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Each navigation gives a new document, which gets the mouse handlers once.
            if (webBrowserAH.Document != null && webBrowserAH.Document != htmlDoc)
            {
                htmlDoc = webBrowserAH.Document;
                htmlDoc.MouseDown += new HtmlElementEventHandler(htmlDoc_MouseDown);
                htmlDoc.MouseMove += new HtmlElementEventHandler(htmlDoc_MouseMove);
                htmlDocLoaded = true;
            }
            webBrowserAH.Document.Body.AttachEventHandler("onselectstart", SelectStart);
        }

        /// <summary>
        /// Brief TopMost brings the window to the front the first time it is shown; bLoaded makes
        /// later calls do nothing.
        /// </summary>
        public void DisplayWnd()
        {
            if (!bLoaded)
            {
                this.TopMost = true;
                this.Show();
                this.WindowState = FormWindowState.Normal;
                this.bLoaded = true;
                this.TopMost = false;
            }
        }

        /// <summary>
        /// A press in the top 92 pixels drags the window, except in the top-right corner (more than
        /// Width - 70 across and under 35 down), where the page's close buttons sit. With Width
        /// 808, a press at X 750, Y 20 is not a drag.
        /// </summary>
        public void htmlDoc_MouseDown(object sender, HtmlElementEventArgs e)
        {
            if (e.MousePosition.Y <= 92)
            {
                if (e.MousePosition.X <= (Width - 70) ||
                e.MousePosition.Y >= 35) // Close button ie9 button
                {
                    Message msg = Message.Create(Handle, WM_NCLBUTTONDOWN, new IntPtr(HT_CAPTION), IntPtr.Zero);
                    WndProc(ref msg);
                }
            }
            // The page can leave the text cursor set, so it is reset to the arrow.
            if (Cursor.Current.Equals(Cursors.IBeam))
            {
                Cursor.Current = Cursors.Default;
            }
        }

        public void htmlDoc_MouseMove(object sender, HtmlElementEventArgs e)
        {
            if (Cursor.Current.Equals(Cursors.IBeam))
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Setting returnValue to false on the page's current event cancels the start of a text
        /// selection.
        /// </summary>
        private void SelectStart(Object sender, EventArgs e)
        {
            mshtml.IHTMLWindow2 window = (mshtml.IHTMLWindow2)webBrowserAH.Document.Window.DomWindow;
            window.@event.returnValue = false;
        }

        /// <summary>
        /// Alt+F4 and Escape go to the page's close script with "maxmin", so the page decides how
        /// the window closes.
        /// </summary>
        private void webBrowserAH_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if ((e.Alt && e.KeyCode == Keys.F4) || (e.KeyCode == Keys.Escape))
                webBrowserAH.Document.InvokeScript("close", new string[1] { "maxmin" });
        }

        /// <summary>
        /// Hourly, per the designer interval; a tick is skipped while a check is still running.
        /// </summary>
        private void autoInfoTimer_Tick(object sender, EventArgs e)
        {
            /// Check for info updates
            if (!infoWorker.IsBusy)
            {
                infoWorker.RunWorkerAsync();
            }
        }

        private void autoUpdateTimer_Tick(object sender, EventArgs e)
        {
            /// Check for application updates
            if (!updaterWorker.IsBusy)
            {
                updaterWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Hourly. With a schedule, a scan starts at the first tick after the interval has passed.
        /// Without one, a tray reminder is shown once the last scan is seven or more days old.
        /// </summary>
        private void autoScanTimer_Tick(object sender, EventArgs e)
        {            
            DateTime scanTime = new DateTime();
            string strLastScan = GetLastScan();
            if (strLastScan != "")
            {
                try
                {
                    scanTime = Convert.ToDateTime(strLastScan);
                }
                catch (FormatException)
                {
                }                
            }

            // A missing or unparsable last-scan value leaves DateTime.MinValue, so the gap is huge
            // and a scan or reminder is always due.
            TimeSpan difScan = DateTime.Now - scanTime;
            if (scanFreq > 0)
            {
                // Example: ah_scanfreq 3 gives scanFreq 28800, so a scan at 08:00 makes the next
                // one due at 16:00, and it starts on the first hourly tick from then on.
                if (difScan.TotalSeconds >= scanFreq)
                {
                    bScanNow = true;
                    checkSession.SetAllScanStatus(true);
                    if (!scannerWorker.IsBusy)
                    {
                        StartScan();
                    }
                }                
            }
            else
            {
                if (difScan.TotalDays >= 7)
                {
                    notificationForm.DisplayMsg(resManager.GetString("SCAN_OUTDATED"), false);
                }
            }
        }

        /// <summary>
        /// Changes only this thread's UI culture and currentCI; a culture name that is not
        /// recognized leaves both as they were.
        /// </summary>
        public void SetCurrentLanguage(string strLang)
        {
            try
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(strLang);
                currentCI = System.Threading.Thread.CurrentThread.CurrentUICulture;
            }
            catch (ArgumentException)
            {
                return;
            }
        }

        /// <summary>
        /// Stores the language through the service first, and changes nothing when that fails. It
        /// then reloads the menu texts and the page's settings and menu sections in the new
        /// culture.
        /// </summary>
        public bool SetLanguage(string strLang)
        {
            try
            {                
                ahApps.SetHKLMValue(@"SOFTWARE\GardeVik", "ah_language", strLang);
            }
            catch
            {
                DisplayInfo("SETTINGS_LANG_ERROR");
                return false;
            }            
            SetCurrentLanguage(strLang);
            SetItemMenuLang();
            if (webBrowserAH.Document != null)
            {
                webBrowserAH.Document.InvokeScript("loadContent", new string[1] { "AH_SETTINGS" });
                webBrowserAH.Document.InvokeScript("loadContent", new string[1] { "AH_MENU" });
            }
            DisplayInfo("SETTINGS_LANG_OK");
            DisplayMessage("");
            return true;            
        }

        /// <summary>
        /// Returns an empty string when the key or the ah_language value is missing.
        /// </summary>
        public string GetLanguage()
        {
            string strLang = "";

            RegistryKey tmpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GardeVik");
            if (tmpKey is null)
            {                
                return strLang;
            }            
            strLang = (string)tmpKey.GetValue("ah_language", "");
            return strLang;
        }

        /// <summary>
        /// Returns 2, the highest level, when the key or value is missing.
        /// </summary>
        public int GetSecurityLevel()
        {
            int securityLevel = 2;

            RegistryKey tmpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GardeVik");
            if (tmpKey is null)
            {                
                return securityLevel;
            }            
            securityLevel = (int)tmpKey.GetValue("ah_seclevel", 2);
            return securityLevel;
        }

        /// <summary>
        /// Builds SysInfo XML with three Information entries: processor name, physical memory and
        /// OS version string.
        /// </summary>
        public string GetSystemInfo()
        {
            string strOSInfo = "";
            string strCPU = "";
            string strMemory = "";
            string strUnit = " GB";
            XmlElement xmlRoot = null;
            XmlElement xmlNew = null;
            XmlDocument xmlInfoBuild = new XmlDocument();
            OperatingSystem OSInfo = Environment.OSVersion;
            strOSInfo = OSInfo.VersionString;
            using (ManagementObjectSearcher searchCompSystem = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem"))
            using (ManagementObjectCollection listComputer = searchCompSystem.Get())
            {
                foreach (ManagementObject mngtComputer in listComputer)
                {
                    using (mngtComputer)
                    {
                        strMemory = mngtComputer["TotalPhysicalMemory"].ToString();
                    }
                }
            }
            // TotalPhysicalMemory is in bytes. Example: 536870912 bytes gives 0.5 GB, which is
            // below 1 and so is shown as 512 MB.
            Decimal dRamInfo = Convert.ToDecimal(strMemory) / 1024 / 1024 / 1024;            
            if (dRamInfo < 1)
            {
                dRamInfo = dRamInfo * 1024;
                strUnit = " MB";
            }
            // A comma decimal separator from the current culture is replaced, so the value always
            // uses a dot.
            strMemory = Convert.ToString(Decimal.Round(dRamInfo, 2)).Replace(",", ".") + strUnit;
            // The name of the first processor is read from the hardware description key; it stays
            // empty if the key is missing.
            RegistryKey tmpKey = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0");
            if (tmpKey != null)
            {
                strCPU = (string)tmpKey.GetValue("ProcessorNameString");
            }            
            xmlRoot = xmlInfoBuild.CreateElement("SysInfo");
            xmlInfoBuild.AppendChild(xmlRoot);
            xmlNew = xmlInfoBuild.CreateElement("Information");
            xmlNew.SetAttribute("name", "process");
            xmlNew.SetAttribute("value", strCPU);
            xmlRoot.AppendChild(xmlNew);
            xmlNew = xmlInfoBuild.CreateElement("Information");
            xmlNew.SetAttribute("name", "memory");
            xmlNew.SetAttribute("value", strMemory);
            xmlRoot.AppendChild(xmlNew);
            xmlNew = xmlInfoBuild.CreateElement("Information");
            xmlNew.SetAttribute("name", "OS");
            xmlNew.SetAttribute("value", strOSInfo);
            xmlRoot.AppendChild(xmlNew);
            return xmlInfoBuild.OuterXml;
        }

        /// <summary>
        /// Returns the localized resource text for the given key.
        /// </summary>
        public string GetXmlPage(string strPageName)
        {
            /// Return xml page            
            string strXup = resManager.GetString(strPageName);
            return strXup;
        }

        /// <summary>
        /// Counts distinct application names with at least one detected check, because one
        /// application can have many checks.
        /// </summary>
        public int GetAppDetectedNum()
        {
            ArrayList appDetected = new ArrayList();
            foreach (SecurityCheck secCheck in checkList)
            {                
                if (secCheck.appDetected)
                {
                    if (!appDetected.Contains(secCheck.appName))
                    {
                        appDetected.Add(secCheck.appName);
                    }                    
                }
            }
            return appDetected.Count;
        }

        /// <summary>
        /// Fills the AH_DASHBOARD format with: {0} detected applications, {1} the change from the
        /// stored ah_badapps count, {2} that stored count, {3} the last scan, {4} the last update.
        /// Example: 5 detected and 3 stored gives {1} = 2. With no key or value, the stored count
        /// equals the current one, so {1} is 0.
        /// </summary>
        public string GetDashPage()
        {
            /// Return the page layout for dashboard
            string strResult = "";
            string strFreemium = "";
            string strLastScan = "";
            string strLastUpdate = "";
            int iAppDetected = 0;
            int iAppDetectedOld = 0;
            strLastScan = GetLastScan();
            if (strLastScan == "")
            {
                strLastScan = resManager.GetString("AUTO_SCAN_UPDATE");
            }
            iAppDetected = GetAppDetectedNum();
            strLastUpdate = ahAutoUpdate.GetLastUpdate();
            if (strLastUpdate == "")
            {
                strLastUpdate = resManager.GetString("AUTO_UPDATE_DATE");
            }            
            RegistryKey tmpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GardeVik");
            if (tmpKey is null)
            {                
                iAppDetectedOld = iAppDetected;
            }
            else
            {
                iAppDetectedOld = (int)tmpKey.GetValue("ah_badapps", iAppDetected);
            }
            strFreemium = resManager.GetString("AH_DASHBOARD");
            strResult = string.Format(strFreemium, iAppDetected, iAppDetected - iAppDetectedOld, iAppDetectedOld, strLastScan, strLastUpdate);
            return strResult;
        }

        public string GetTotalSecChecks()
        {
            /// Return total security checks
            return iTotalSecChecks.ToString();
        }

        public string GetTotalAppChecks()
        {
            /// Return total applications checks
            return iTotalAppChecks.ToString();
        }

        public string GetInformation()
        {
            string strInfoSt = resManager.GetString("AH_MAIN_INFO");
            return strInfoSt;
        }

        /// <summary>
        /// Quotes the executable path so a path with spaces stays one argument; the service does
        /// the registry write.
        /// </summary>
        private bool SetStartupReg(bool bSet)
        {
            /// File path string with ""
            string strFilePath = "\"" + Assembly.GetExecutingAssembly().Location + "\"";
            bool bSuccess = false;
            bSuccess = ahApps.SetStartupReg(strFilePath, bSet);
            return bSuccess;
        }

        /// <summary>
        /// Returns "startup|startscan|scanfreq", e.g. "1|0|3", or an empty string when the key is
        /// missing.
        /// </summary>
        public string GetScanSettings()
        {
            string strSettings = "";

            RegistryKey tmpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GardeVik");
            if (tmpKey is null)
            {                
                return strSettings;
            }            
            strSettings += Convert.ToString((int)tmpKey.GetValue("ah_startup", 0)) + "|";
            strSettings += Convert.ToString((int)tmpKey.GetValue("ah_startscan", 0)) + "|";
            strSettings += Convert.ToString((int)tmpKey.GetValue("ah_scanfreq", 0));
            return strSettings;
        }

        /// <summary>
        /// A missing key counts as a first install: ah_startup is written as 1 and start-up
        /// registration is turned on. ah_install is written only when it is missing. Each step
        /// happens once, because later runs find the values.
        /// </summary>
        private void SetDefaultSettings()
        {
            /// Set default parameters
            bool bRegExist = false;
            bool bInstall = false;
            RegistryKey tmpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GardeVik");
            if (tmpKey is null)
            {
                bRegExist = true;
                bInstall = true;
            }
            else
            {
                if (tmpKey.GetValue("ah_startup") is null)
                {
                    bRegExist = true;
                }
                if (tmpKey.GetValue("ah_install") is null)
                {
                    bInstall = true;
                }
            }
            if (bRegExist)
            {
                ahApps.SetHKLMValue(@"SOFTWARE\GardeVik", "ah_startup", 1);
                SetStartupReg(true);
            }            
            if (bInstall)
            {
                ahApps.SetHKLMValue(@"SOFTWARE\GardeVik", "ah_install", 1);
            }            
        }

        public bool SetScanSettings(int iParam, bool bSelected, int iValue)
        {
            return true;
        }

        public bool SetUpdateSettings(int iParam, bool bSelected)
        {
            return true;
        }

        public string GetUpdateSettings()
        {
            string strSettings = "";

            return strSettings;
        }

        /// <summary>
        /// Field 1 of the settings string is ah_startscan. With no key, bScanNow keeps its start
        /// value of true.
        /// </summary>
        private void CheckSettings()
        {
            /// Check if app needs iScan
            string strSettings = "";
            strSettings = GetScanSettings();
            if (strSettings != "")
            {
                string[] tmpset = strSettings.Split('|');
                if (tmpset[1] == "0")
                {
                    bScanNow = false;
                }
                else
                {
                    bScanNow = true;
                }
            }
        }

        /// <summary>
        /// Returns the executing assembly's four-part version, which the updater compares with the
        /// server's.
        /// </summary>
        public string GetVersion()
        {
            /// Get assembly info
            Assembly objExe = Assembly.GetExecutingAssembly();
            return objExe.GetName().Version.ToString();
        }

        public string GetUsername()
        {
            return "";
        }

        /// <summary>
        /// Uses DateTime.Now.ToString in the current culture, which is what Convert.ToDateTime in
        /// the scan timer parses. A failed write returns false, and the caller ignores it.
        /// </summary>
        private bool SetLastScan()
        {
            try
            {
                ahApps.SetHKLMValue(@"SOFTWARE\GardeVik", "ah_lastscan", DateTime.Now.ToString());
            }
            catch
            {
                return false;
            }
            return true;
        }

        private string GetLastScan()
        {
            string strLastScan = "";

            RegistryKey tmpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GardeVik");
            if (tmpKey is null)
            {
                return strLastScan;
            }
            strLastScan = (string)tmpKey.GetValue("ah_lastscan", "");
            tmpKey.Close();
            return strLastScan;
        }

        /// <summary>
        /// scanFreq = (24 / ah_scanfreq) * 3600 with integer division: 3 gives 28800 s, 5 gives 4 *
        /// 3600 = 14400 s, and any value above 24 gives 0, which takes the no-schedule path. A
        /// missing key leaves scanFreq unchanged.
        /// </summary>
        private void SetScanFrequency()
        {
            int iScanVal = 0;

            RegistryKey tmpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GardeVik");
            if (tmpKey is null)
            {
                return;
            }
            iScanVal = (int)tmpKey.GetValue("ah_scanfreq", 0);
            if (iScanVal > 0)
            {
                scanFreq = (24 / iScanVal) * 3600;
            }
            else
            {
                scanFreq = 0;
            }
        }

        private void SetExpDate()
        {
        }

        private int CheckExpDate()
        {
            return 0;
        }

        public string GetExpDate()
        {
            string strNagWarn = "";
            strNagWarn = resManager.GetString("VERSION_UPGRADE_2");
            return strNagWarn;
        }

        /// <summary>
        /// Read by the page while a scan runs.
        /// </summary>
        public int GetProgress()
        {
            return scanPercent;
        }

        private void Test_Click(object sender, EventArgs e)
        {
            this.notificationForm.DisplayMsg("Hello", false);
        }

        /// <summary>
        /// The filter is added for the whole application's message loop, not only this form.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            Application.AddMessageFilter(mouseFilter);
        }

        /// <summary>
        /// Draws a one-pixel border in the 3-pixel margin left around the browser control.
        /// </summary>
        private void MainForm_Paint(object sender, PaintEventArgs e)
        {
            ControlPaint.DrawBorder(e.Graphics, this.ClientRectangle,
            Color.DarkBlue, ButtonBorderStyle.Solid);
        }

        /// <summary>
        /// Formats the help link with strMainSite and passes it to Process.Start, which opens it
        /// with the shell's default handler.
        /// </summary>
        public void GoToHelp()
        {
            string model = "";
            model = string.Format(resManager.GetString("MENU_URL_ONLINEHELP"), strMainSite);
            if (model != "")
            {
                Process.Start(model);
            }
        }

        public void GoToBuy()
        {
            string model = "";
            model = string.Format(resManager.GetString("MENU_URL_BUYONLINE"), strMainSite);
            if (model != "")
            {
                Process.Start(model);
            }
        }

        /// <summary>
        /// Opens only absolute http or https URIs in the default browser; any other input is
        /// ignored without a message.
        /// </summary>
        public void StartBrowser(string strURL)
        {
            Uri uriTarget;
            if (Uri.TryCreate(strURL, UriKind.Absolute, out uriTarget) &&
                (uriTarget.Scheme == Uri.UriSchemeHttp || uriTarget.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(uriTarget.AbsoluteUri);
            }
        }

        /// <summary>
        /// Uses the current UI culture, so SetLanguage calls it again after changing the language.
        /// </summary>
        private void SetItemMenuLang()
        {
            openToolStripMenuItem.Text = resManager.GetString("MENU_OPEN");            
            exitToolStripMenuItem.Text = resManager.GetString("MENU_EXIT");
            updateToolStripMenuItem.Text = resManager.GetString("MENU_UPDATE");
            buyOnlineToolStripMenuItem.Text = resManager.GetString("MENU_BUYONLINE");
            webSiteToolStripMenuItem.Text = resManager.GetString("MENU_WEBSITE");
            onlineHelpToolStripMenuItem.Text = resManager.GetString("MENU_ONLINEHELP");
        }

        private void onlineHelpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartBrowser(string.Format(resManager.GetString("MENU_URL_ONLINEHELP"), strMainSite));
        }

        private void updateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!updaterWorker.IsBusy)
            {
                updaterWorker.RunWorkerAsync();
            }
        }

        private void buyOnlineToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartBrowser(string.Format(resManager.GetString("MENU_URL_BUYONLINE"), strMainSite));
        }

        private void webSiteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartBrowser(string.Format(resManager.GetString("MENU_URL_WEBSITE"), strMainSite));
        }

        /// <summary>
        /// Called every minute; errors are ignored, so a missing service shows no message here.
        /// </summary>
        private void keepAliveTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                ahApps.KeepAlive();
            }
            catch
            {
            }
        }

        /// Designer components
        private IContainer components;
        private WebBrowser webBrowserAH;
        private NotifyIcon notifyAHIcon;
        private ContextMenuStrip contextAHMenuStrip;
        private ToolStripMenuItem openToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        /// <summary>
        /// The update, scan and info timers run hourly (3600000 ms), and keep-alive runs every
        /// minute (60000 ms); all start enabled.
        /// </summary>
        private System.Windows.Forms.Timer autoUpdateTimer;
        private System.Windows.Forms.Timer autoScanTimer;
        private System.Windows.Forms.Timer autoInfoTimer;
        private ToolStripMenuItem updateToolStripMenuItem;
        private ToolStripMenuItem buyOnlineToolStripMenuItem;
        private ToolStripMenuItem webSiteToolStripMenuItem;
        private ToolStripMenuItem onlineHelpToolStripMenuItem;
        private System.Windows.Forms.Timer keepAliveTimer;

        /// <summary>
        /// The timers, tray icon and context menu were made with components, so disposing it
        /// disposes them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The browser sits 3 pixels in on each side of the 808 x 627 client area. The form starts
        /// minimized, and the tray items start disabled until the constructor enables them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
            this.webBrowserAH = new WebBrowser();
            this.notifyAHIcon = new NotifyIcon(this.components);
            this.contextAHMenuStrip = new ContextMenuStrip(this.components);
            this.openToolStripMenuItem = new ToolStripMenuItem();
            this.updateToolStripMenuItem = new ToolStripMenuItem();
            this.buyOnlineToolStripMenuItem = new ToolStripMenuItem();
            this.webSiteToolStripMenuItem = new ToolStripMenuItem();
            this.onlineHelpToolStripMenuItem = new ToolStripMenuItem();
            this.exitToolStripMenuItem = new ToolStripMenuItem();
            this.autoUpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.autoScanTimer = new System.Windows.Forms.Timer(this.components);
            this.autoInfoTimer = new System.Windows.Forms.Timer(this.components);
            this.keepAliveTimer = new System.Windows.Forms.Timer(this.components);
            this.contextAHMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // webBrowserAH
            // 
            this.webBrowserAH.AllowWebBrowserDrop = false;
            this.webBrowserAH.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.webBrowserAH.Location = new Point(3, 3);
            this.webBrowserAH.Margin = new Padding(0);
            this.webBrowserAH.MinimumSize = new Size(20, 20);
            this.webBrowserAH.Name = "webBrowserAH";
            this.webBrowserAH.ScriptErrorsSuppressed = true;
            this.webBrowserAH.ScrollBarsEnabled = false;
            this.webBrowserAH.Size = new Size(802, 621);
            this.webBrowserAH.TabIndex = 0;
            this.webBrowserAH.Url = new Uri("", UriKind.Relative);
            this.webBrowserAH.WebBrowserShortcutsEnabled = false;
            this.webBrowserAH.PreviewKeyDown += new PreviewKeyDownEventHandler(this.webBrowserAH_PreviewKeyDown);
            this.webBrowserAH.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.webBrowserAH_DocumentCompleted);
            // 
            // notifyAHIcon
            // 
            this.notifyAHIcon.ContextMenuStrip = this.contextAHMenuStrip;
            this.notifyAHIcon.Icon = (Icon)resources.GetObject("notifyAHIcon.Icon");
            this.notifyAHIcon.Text = "GardeVik";
            this.notifyAHIcon.Visible = true;
            this.notifyAHIcon.MouseDoubleClick += new MouseEventHandler(this.notifyAHIcon_MouseDoubleClick);
            // 
            // contextAHMenuStrip
            // 
            this.contextAHMenuStrip.Items.AddRange(new ToolStripItem[] {
            this.openToolStripMenuItem,
            this.updateToolStripMenuItem,
            this.buyOnlineToolStripMenuItem,
            this.webSiteToolStripMenuItem,
            this.onlineHelpToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.contextAHMenuStrip.Name = "contextAHMenuStrip";
            this.contextAHMenuStrip.Size = new Size(139, 136);
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Enabled = false;
            this.openToolStripMenuItem.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new Size(138, 22);
            this.openToolStripMenuItem.Text = "Open";
            this.openToolStripMenuItem.Click += new EventHandler(this.openToolStripMenuItem_Click);
            // 
            // updateToolStripMenuItem
            // 
            this.updateToolStripMenuItem.Enabled = false;
            this.updateToolStripMenuItem.Name = "updateToolStripMenuItem";
            this.updateToolStripMenuItem.Size = new Size(138, 22);
            this.updateToolStripMenuItem.Text = "Update";
            this.updateToolStripMenuItem.Click += new EventHandler(this.updateToolStripMenuItem_Click);
            // 
            // buyOnlineToolStripMenuItem
            // 
            this.buyOnlineToolStripMenuItem.Enabled = false;
            this.buyOnlineToolStripMenuItem.Name = "buyOnlineToolStripMenuItem";
            this.buyOnlineToolStripMenuItem.Size = new Size(138, 22);
            this.buyOnlineToolStripMenuItem.Text = "Buy online";
            this.buyOnlineToolStripMenuItem.Click += new EventHandler(this.buyOnlineToolStripMenuItem_Click);
            // 
            // webSiteToolStripMenuItem
            // 
            this.webSiteToolStripMenuItem.Enabled = false;
            this.webSiteToolStripMenuItem.Name = "webSiteToolStripMenuItem";
            this.webSiteToolStripMenuItem.Size = new Size(138, 22);
            this.webSiteToolStripMenuItem.Text = "Web site";
            this.webSiteToolStripMenuItem.Click += new EventHandler(this.webSiteToolStripMenuItem_Click);
            // 
            // onlineHelpToolStripMenuItem
            // 
            this.onlineHelpToolStripMenuItem.Enabled = false;
            this.onlineHelpToolStripMenuItem.Name = "onlineHelpToolStripMenuItem";
            this.onlineHelpToolStripMenuItem.Size = new Size(138, 22);
            this.onlineHelpToolStripMenuItem.Text = "Online help";
            this.onlineHelpToolStripMenuItem.Click += new EventHandler(this.onlineHelpToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Enabled = false;
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new Size(138, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new EventHandler(this.ExitMenu_Click);
            // 
            // autoUpdateTimer
            // 
            this.autoUpdateTimer.Enabled = true;
            this.autoUpdateTimer.Interval = 3600000;
            this.autoUpdateTimer.Tick += new EventHandler(this.autoUpdateTimer_Tick);
            // 
            // autoScanTimer
            // 
            this.autoScanTimer.Enabled = true;
            this.autoScanTimer.Interval = 3600000;
            this.autoScanTimer.Tick += new EventHandler(this.autoScanTimer_Tick);
            // 
            // autoInfoTimer
            // 
            this.autoInfoTimer.Enabled = true;
            this.autoInfoTimer.Interval = 3600000;
            this.autoInfoTimer.Tick += new EventHandler(this.autoInfoTimer_Tick);
            // 
            // keepAliveTimer
            // 
            this.keepAliveTimer.Enabled = true;
            this.keepAliveTimer.Interval = 60000;
            this.keepAliveTimer.Tick += new EventHandler(this.keepAliveTimer_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.LightGray;
            this.ClientSize = new Size(808, 627);
            this.Controls.Add(this.webBrowserAH);
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MinimumSize = new Size(808, 627);
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "GardeVik";
            this.WindowState = FormWindowState.Minimized;
            this.Load += new EventHandler(this.MainForm_Load);
            this.Paint += new PaintEventHandler(this.MainForm_Paint);
            this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
            this.contextAHMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
