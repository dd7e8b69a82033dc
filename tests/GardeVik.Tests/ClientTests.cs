/*
 * Drives the one MainForm that ClientFixture starts, always through fixture.Run so each call runs
 * on the form's thread, and checks the settings it stores under HKLM, the XML and HTML its pages
 * read, scans, resizing and language. A second, in-process GardeVikService is used only to write
 * registry values directly, so that a test can set up state without going through the form. All
 * tests share the form, the hosted engine and the registry, so a test that changes a setting sets
 * it back before it ends.
 */
extern alias engine;
extern alias client;

using System;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using Xunit;
using MainForm = client::GardeVik.MainForm;
using WebClientAH = client::GardeVik.WebClientAH;
using Cursor = System.Windows.Forms.Cursor;
using Cursors = System.Windows.Forms.Cursors;

namespace GardeVik.Tests
{
    /// <summary>
    /// The collection hands every test the same ClientFixture, so the form is started only once.
    /// </summary>
    [Collection("Client")]
    public class ClientTests
    {
        private ClientFixture fixture;
        /// <summary>
        /// Not the hosted instance: it is used only for SetHKLMValue, which writes the registry and
        /// needs no SetEnv.
        /// </summary>
        private engine::GardeVik.GardeVikService engineService = new engine::GardeVik.GardeVikService();

        public ClientTests(ClientFixture clientFixture)
        {
            fixture = clientFixture;
        }

        /// <summary>
        /// LoadXml throws on malformed text, so a page string that is not well-formed fails the
        /// test here.
        /// </summary>
        private XmlDocument Xml(string strXml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(strXml);
            return xmlDoc;
        }

        [Fact]
        public void StartLoadsCheckListAndWritesDefaults()
        {
            // The form returns its counts as strings; 23 is the number of plug-ins the engine
            // builds.
            Assert.Equal("23", fixture.Run(f => f.GetTotalAppChecks()));
            Assert.NotEqual("0", fixture.Run(f => f.GetTotalSecChecks()));
            Assert.Equal(1, fixture.HKLMValue("ah_startup"));
            Assert.Equal(1, fixture.HKLMValue("ah_install"));
            string strRun = (string)Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run").GetValue("GardeVik");
            // The Run entry is the client assembly's path, wrapped in double quotes.
            Assert.Equal("\"" + typeof(MainForm).Assembly.Location + "\"", strRun);
        }

        [Fact]
        public void CheckListFollowsScanStatus()
        {
            // Java is appID 5 and has six checks in this layout.
            XmlDocument xmlList = Xml(fixture.Run(f => f.GetCheckList()));
            XmlElement java = (XmlElement)xmlList.SelectSingleNode("/SecurityChecks/Application[@id='5']");
            Assert.Equal("Java", java.GetAttribute("name"));
            Assert.Equal("True", java.GetAttribute("detected"));
            Assert.Equal(6, java.ChildNodes.Count);

            // Turning off one of Java's checks leaves the application element checked; the check
            // is turned back on at the end so that later tests scan it.
            fixture.Run(f => { f.SetScanStatus(5, 1, false); return 0; });
            xmlList = Xml(fixture.Run(f => f.GetCheckList()));
            Assert.Equal("False", ((XmlElement)xmlList.SelectSingleNode("//Application[@id='5']/SecurityCheck[@id='1']")).GetAttribute("checked"));
            Assert.Equal("True", ((XmlElement)xmlList.SelectSingleNode("//Application[@id='5']")).GetAttribute("checked"));
            fixture.Run(f => { f.SetScanStatus(5, 1, true); return 0; });
        }

        [Fact]
        public void ScanStoresResultsWarningsFirst()
        {
            // Checks of applications that are not installed are left out; the scan stays full.
            XmlDocument xmlList = Xml(fixture.Run(f => f.GetCheckList()));
            // These checks stay off after this test, so later scans in the collection skip
            // applications that are not installed.
            foreach (XmlElement app in xmlList.SelectNodes("//Application[@detected='False']"))
            {
                foreach (XmlElement check in app.ChildNodes)
                {
                    fixture.Run(f => { f.SetScanStatus(int.Parse(app.GetAttribute("id")), int.Parse(check.GetAttribute("id")), false); return 0; });
                }
            }
            // Clearing both values first means that the values read after the scan were written by
            // the scan.
            engineService.SetHKLMValue(@"SOFTWARE\GardeVik", "ah_lastscan", "");
            engineService.SetHKLMValue(@"SOFTWARE\GardeVik", "ah_seclevel", 0);

            // StartScan only starts the worker; WaitForScan is needed before reading progress or
            // stored values.
            Assert.True(fixture.Run(f => f.StartScan()));
            fixture.WaitForScan();
            Assert.Equal(100, fixture.Run(f => f.GetProgress()));

            // Within Firefox (appID 7) the warning check 2 comes before the information checks 1
            // and 3.
            XmlDocument xmlResults = Xml(fixture.Run(f => f.GetResults(1)));
            XmlNodeList firefox = xmlResults.SelectNodes("//Application[@id='7']/SecurityCheck");
            Assert.Equal(new[] { "2", "1", "3" }, firefox.Cast<XmlElement>().Take(3).Select(e => e.GetAttribute("id")));
            Assert.Equal("WARNING", ((XmlElement)firefox[0]).GetAttribute("info"));
            Assert.Equal("INFORMATION", ((XmlElement)firefox[1]).GetAttribute("info"));
            // Java 1.6.0_20 needs a manual update: level 2.
            Assert.Equal(2, fixture.HKLMValue("ah_seclevel"));
            // ah_badapps counts applications that have at least one WARNING check, not the
            // warnings themselves.
            Assert.Equal(xmlResults.SelectNodes("//Application[SecurityCheck/@info='WARNING']").Count, fixture.HKLMValue("ah_badapps"));
            // Convert.ToDateTime throws unless the scan stored a readable date.
            Convert.ToDateTime(fixture.HKLMValue("ah_lastscan"));

            // A cancelled scan stores nothing.
            engineService.SetHKLMValue(@"SOFTWARE\GardeVik", "ah_lastscan", "");
            engineService.SetHKLMValue(@"SOFTWARE\GardeVik", "ah_seclevel", 0);
            // Start and Cancel run in one UI call, so the worker is cancelled before it can finish
            // and store results.
            fixture.Run(f => { f.StartScan(); f.Cancel(); return 0; });
            fixture.WaitForScan();
            Assert.Equal("", fixture.HKLMValue("ah_lastscan"));
            Assert.Equal(0, fixture.HKLMValue("ah_seclevel"));
            Assert.True(fixture.Run(f => f.GetProgress()) < 100);
        }

        [Fact]
        public void DashboardShowsStoredCounts()
        {
            // Values written directly, so the page shows stored figures and runs no scan.
            engineService.SetHKLMValue(@"SOFTWARE\GardeVik", "ah_seclevel", 1);
            engineService.SetHKLMValue(@"SOFTWARE\GardeVik", "ah_badapps", 1);
            Assert.Equal(1, fixture.Run(f => f.GetSecurityLevel()));

            string strDash = fixture.Run(f => f.GetDashPage());
            int iDetected = fixture.Run(f => f.GetAppDetectedNum());
            // Five applications are detected in the test layout; the dashboard shows its counts as
            // table cells.
            Assert.Equal(5, iDetected);
            Assert.Contains("<td>5</td>", strDash);
            Assert.Contains("<td>4</td>", strDash);
            Assert.Contains("<td>1</td>", strDash);
        }

        [Fact]
        public void ProxySettingsCheckThePort()
        {
            // 70000 is above the highest TCP port, 65535, and "port" is not a number, so both are
            // refused and nothing is stored.
            Assert.False(fixture.Run(f => f.SetProxySettings(true, "proxy.local", "70000", "user", "pwd")));
            Assert.False(fixture.Run(f => f.SetProxySettings(true, "proxy.local", "port", "user", "pwd")));
            // A null password is accepted and read back as an empty last field; the string is
            // enabled flag (1 or 0), host, port, user and password, joined by bars.
            Assert.True(fixture.Run(f => f.SetProxySettings(true, "proxy.local", "3128", "user", null)));
            Assert.Equal("1|proxy.local|3128|user|", fixture.Run(f => f.GetProxySettings()));
            // The password is stored encrypted, and read back as typed by the page and the web client.
            Assert.True(fixture.Run(f => f.SetProxySettings(true, "proxy.local", "3128", "user", "pwd")));
            Assert.NotEqual("pwd", fixture.HKLMValue("proxy_pwd"));
            Assert.Equal("1|proxy.local|3128|user|pwd", fixture.Run(f => f.GetProxySettings()));
            // A new WebClientAH reads the stored proxy itself, and its credentials hold the
            // password as typed.
            Assert.Equal("pwd", ((NetworkCredential)new WebClientAH().Proxy.Credentials).Password);
            // No host: the proxy is cleared.
            WebClientAH webClient = new WebClientAH();
            // An empty host gives no proxy at all, whatever port is passed.
            webClient.SetProxy("", 3128, "", "");
            Assert.Null(webClient.Proxy);
            // Turning the proxy off still stores the port given.
            Assert.True(fixture.Run(f => f.SetProxySettings(false, "", "8080", "", "")));
            Assert.Equal("0||8080||", fixture.Run(f => f.GetProxySettings()));
        }

        [Fact]
        public void RightEdgeResizesTheWidth()
        {
            // A press on the right edge, halfway down, takes the horizontal resize cursor.
            FieldInfo mouseFilter = typeof(MainForm).GetField("mouseFilter", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo mouseDown = mouseFilter.FieldType.GetMethod("MouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo mouseUp = mouseFilter.FieldType.GetMethod("MouseUp", BindingFlags.NonPublic | BindingFlags.Instance);
            // For a form at x=100 that is 800 wide, the pointer goes to x=898, two pixels inside
            // the right edge; the filter's private handlers are invoked directly instead of
            // sending real mouse events.
            Cursor cursor = fixture.Run(f =>
            {
                Cursor.Position = new Point(f.Location.X + f.Width - 2, f.Location.Y + f.Height / 2);
                mouseDown.Invoke(mouseFilter.GetValue(f), null);
                mouseUp.Invoke(mouseFilter.GetValue(f), null);
                return f.Cursor;
            });
            Assert.Equal(Cursors.SizeWE, cursor);
        }

        [Fact]
        public void LanguageIsStoredAndApplied()
        {
            // The language code is stored, and the form's culture becomes "fr".
            Assert.True(fixture.Run(f => f.SetLanguage("FR")));
            Assert.Equal("FR", fixture.Run(f => f.GetLanguage()));
            // The UI culture that the form keeps for its workers.
            FieldInfo currentCI = typeof(MainForm).GetField("currentCI", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal("fr", ((System.Globalization.CultureInfo)currentCI.GetValue(fixture.mainForm)).Name);
            // The tray menu is relabelled from the French satellite, then from the English set again.
            FieldInfo exitItem = typeof(MainForm).GetField("exitToolStripMenuItem", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal("Quitter", fixture.Run(f => ((System.Windows.Forms.ToolStripMenuItem)exitItem.GetValue(f)).Text));
            // Switching back to English keeps the shared form in English for the other tests.
            Assert.True(fixture.Run(f => f.SetLanguage("EN")));
            Assert.Equal("Exit", fixture.Run(f => ((System.Windows.Forms.ToolStripMenuItem)exitItem.GetValue(f)).Text));
        }

        [Fact]
        public void ScanScheduleRules()
        {
            // The start setting is toggled off and on, leaving it on for the other tests.
            fixture.Run(f => { f.SetStart(false); return 0; });
            Assert.False(fixture.Run(f => f.GetStart()));
            fixture.Run(f => { f.SetStart(true); return 0; });
            Assert.True(fixture.Run(f => f.GetStart()));

            engineService.SetHKLMValue(@"SOFTWARE\GardeVik", "ah_startscan", 0);
            engineService.SetHKLMValue(@"SOFTWARE\GardeVik", "ah_scanfreq", 5);
            // The first field follows the SetStart call above; the other two are the values just
            // written.
            Assert.Equal("1|0|5", fixture.Run(f => f.GetScanSettings()));

            // Scans per day become seconds between scans; more than 24 a day means no schedule.
            MethodInfo setScanFrequency = typeof(MainForm).GetMethod("SetScanFrequency", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo scanFreq = typeof(MainForm).GetField("scanFreq", BindingFlags.NonPublic | BindingFlags.Instance);
            // SetScanFrequency is private and reads ah_scanfreq: 5 gives 14400 seconds, 25 gives
            // 0.
            fixture.Run(f => setScanFrequency.Invoke(f, null));
            Assert.Equal(14400, scanFreq.GetValue(fixture.mainForm));
            engineService.SetHKLMValue(@"SOFTWARE\GardeVik", "ah_scanfreq", 25);
            fixture.Run(f => setScanFrequency.Invoke(f, null));
            Assert.Equal(0, scanFreq.GetValue(fixture.mainForm));
            // Cleared again so that no schedule is left for later tests.
            engineService.SetHKLMValue(@"SOFTWARE\GardeVik", "ah_scanfreq", 0);
        }

        [Fact]
        public void StartBrowserOpensOnlyWebAddresses()
        {
            // The file, script and relative addresses return without an exception, so none of them
            // reaches Process.Start.
            fixture.Run(f => { f.StartBrowser("file:///etc/passwd"); f.StartBrowser("javascript:alert(1)"); f.StartBrowser("help.html"); return 0; });
            // A web address reaches Process.Start, which finds no browser here.
            Assert.Throws<System.ComponentModel.Win32Exception>(() => fixture.Run(f => { f.StartBrowser("https://www.vendor.example/help/"); return 0; }));
        }

        [Fact]
        public void CheckLicenseRefusesMadeUpLicence()
        {
            // A licence key that was never issued is refused.
            Assert.False(fixture.Run(f => new client::GardeVik.LicenseForm().CheckLicense("user", "0123456789abcdef0123456789abcdef")));
        }
    }
}
