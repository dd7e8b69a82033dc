/*
 * Exercises the client form's update check, update download, news feed and proxy setting against a
 * local HTTP process. Each test instance starts VendorSite.exe under mono on a free loopback port,
 * serving files from a new folder in the fixture's layout, keeps the lines it prints as a request
 * log, and kills it in Dispose. Tests reach the form's private AutoUpdate, InfoUpdate and
 * service-client fields by reflection and write the files the site should serve. Network calls run
 * on a pool thread through Worker, and the tests then check return codes, downloaded files and the
 * logged requests.
 */
extern alias client;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;
using AutoUpdate = client::GardeVik.AutoUpdate;
using InfoUpdate = client::GardeVik.InfoUpdate;
using MainForm = client::GardeVik.MainForm;
using WebClientAH = client::GardeVik.WebClientAH;

namespace GardeVik.Tests
{
    /// <summary>
    /// The update check, the update download and the news against the vendor's site stand-in
    /// (stubs/VendorSite), started on a free loopback port, with the form's own AutoUpdate,
    /// InfoUpdate and WebClientAH.
    /// </summary>
    [Collection("Client")]
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// The fixture is shared by the "Client" collection, so the layout and registry persist
        /// between tests, and tests reset what they change.
        /// </summary>
        private ClientFixture fixture;
        private Process vendorSite;
        /// <summary>
        /// The list is filled from the process output event on another thread, so every access
        /// takes its lock.
        /// </summary>
        private List<string> requests = new List<string>();
        private string strSite;
        private string strFolder;

        public UpdateTests(ClientFixture clientFixture)
        {
            fixture = clientFixture;
            // A fresh folder per test instance keeps files served for one test away from the
            // others.
            strFolder = fixture.layout.Dir("site" + Guid.NewGuid().ToString("N"));
            int iPort = FreePort();
            strSite = "http://127.0.0.1:" + iPort;
            // The test assembly runs from a shadow copy; the stand-in lies beside the original.
            string strExe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(UpdateTests).Assembly.CodeBase).LocalPath), "VendorSite.exe");
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + strExe + "\" " + iPort + " \"" + strFolder + "\"");
            psi.UseShellExecute = false;
            // The output must be redirected for OutputDataReceived to fire, and the handler is
            // attached before BeginOutputReadLine so that no line is lost.
            psi.RedirectStandardOutput = true;
            vendorSite = Process.Start(psi);
            // A null Data marks the end of the stream and is skipped.
            vendorSite.OutputDataReceived += (sender, e) => { lock (requests) { if (e.Data != null) requests.Add(e.Data); } };
            vendorSite.BeginOutputReadLine();
            // Waits up to 100 × 100 ms = 10 s for the first output line as a sign the site is up,
            // then goes on either way.
            for (int i = 0; i < 100 && Requests().Count == 0; i++)
            {
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            vendorSite.Kill();
            // Waiting for the exit ensures the process is gone before the next test starts its
            // own.
            vendorSite.WaitForExit();
        }

        private static int FreePort()
        {
            // Port 0 lets the OS choose a free port; the listener is stopped at once, so the
            // number can be handed on or used as an address with no listener.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int iPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return iPort;
        }

        private List<string> Requests()
        {
            lock (requests)
            {
                return new List<string>(requests);
            }
        }

        private T Field<T>(string strName)
        {
            // GetField returns null for an unknown name, so a misspelt field ends in a
            // NullReferenceException here.
            return (T)typeof(MainForm).GetField(strName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fixture.mainForm);
        }

        /// <summary>Runs a web call off the test's synchronization context, as the form's workers do.</summary>
        private static T Worker<T>(Func<T> call)
        {
            // Result blocks until the call ends, and any exception arrives wrapped in an
            // AggregateException.
            return Task.Run(call).Result;
        }

        private void Serve(string strPath, string strText)
        {
            // The path uses '/' as in the URL; its folders must already exist, which is why the
            // tests create "update".
            File.WriteAllText(Path.Combine(strFolder, strPath.Replace('/', Path.DirectorySeparatorChar)), strText);
        }

        private static string Md5(byte[] data)
        {
            // Gives lower-case hex without dashes: bytes AB 01 become "AB-01" and then "ab01".
            return BitConverter.ToString(new MD5CryptoServiceProvider().ComputeHash(data)).Replace("-", "").ToLower();
        }

        private string Config(string strVersion, string strHash)
        {
            // The url points at the installer on the same site, which the download test writes
            // into the folder.
            return "<config version=\"" + strVersion + "\" hash=\"" + strHash + "\" url=\"" + strSite + "/GardeVik-setup.exe\" exp=\"\"/>";
        }

        [Fact]
        public void UpdateCheckComparesTheServedVersion()
        {
            Directory.CreateDirectory(Path.Combine(strFolder, "update"));
            AutoUpdate autoUpdate = Field<AutoUpdate>("ahAutoUpdate");
            string strVersion = fixture.Run(f => f.GetVersion());

            Serve("update/ah.update", Config("9.9.9.9", "0123456789abcdef0123456789abcdef"));
            Assert.True(Worker(() => autoUpdate.SetURLConfig(strSite + "/update/ah.update")));
            // The test expects 1 when the served version is newer.
            Assert.Equal(1, autoUpdate.CheckVersion(strVersion));
            // The site logs the POST with empty usr and lic fields and status 200.
            Assert.Contains(Requests(), r => r.StartsWith("POST /update/ah.update usr= lic= -> 200"));

            Serve("update/ah.update", Config(strVersion, "0123456789abcdef0123456789abcdef"));
            Assert.True(Worker(() => autoUpdate.SetURLConfig(strSite + "/update/ah.update")));
            // The test expects 2 when the served version equals the form's.
            Assert.Equal(2, autoUpdate.CheckVersion(strVersion));

            Serve("update/ah.update", Config("9.9.9.9", ""));
            Assert.True(Worker(() => autoUpdate.SetURLConfig(strSite + "/update/ah.update")));
            // An empty hash yields 0 even though the version is newer.
            Assert.Equal(0, autoUpdate.CheckVersion(strVersion));
        }

        [Fact]
        public void UpdateCheckFailsWithTheServerDown()
        {
            AutoUpdate autoUpdate = Field<AutoUpdate>("ahAutoUpdate");
            // Nothing listens on a port that was just freed, so the connection fails.
            Assert.False(Worker(() => autoUpdate.SetURLConfig("http://127.0.0.1:" + FreePort() + "/update/ah.update")));
            // A missing file is a 404: no config either.
            Assert.False(Worker(() => autoUpdate.SetURLConfig(strSite + "/update/missing.update")));
        }

        [Fact]
        public void NewsIsShownOncePerId()
        {
            InfoUpdate infoUpdate = Field<InfoUpdate>("ahInfoUpdate");
            // INFO_URL from the form's resources is a path appended to the site's base address.
            string strInfoUrl = strSite + fixture.mainForm.resManager.GetString("INFO_URL");
            Directory.CreateDirectory(Path.Combine(strFolder, "update"));

            Serve("update/ah.info", "<info id=\"41\" text=\"A new guide is online.\" url=\"" + strSite + "/guide\"/>");
            Assert.True(Worker(() => infoUpdate.SetURLConfig(strInfoUrl)));
            Assert.True(infoUpdate.GetInformation());
            Assert.StartsWith("A new guide is online. ", infoUpdate.strInfo);
            Assert.Contains(strSite + "/guide", infoUpdate.strInfo);
            Assert.True(Worker(() => infoUpdate.SetURLConfig(strInfoUrl)));
            // The same id on a second fetch yields false, so each news item is shown once.
            Assert.False(infoUpdate.GetInformation());

            Serve("update/ah.info", "<info id=\"42\" text=\"Another one.\" url=\"\"/>");
            Assert.True(Worker(() => infoUpdate.SetURLConfig(strInfoUrl)));
            Assert.True(infoUpdate.GetInformation());
            // With an empty url, the text is followed only by a single space.
            Assert.Equal("Another one. ", infoUpdate.strInfo);
        }

        [Fact]
        public void UpdateDownloadIsCheckedBeforeItRuns()
        {
            byte[] setup = new byte[] { 77, 90, 1, 2, 3, 4 };
            File.WriteAllBytes(Path.Combine(strFolder, "GardeVik-setup.exe"), setup);
            Directory.CreateDirectory(Path.Combine(strFolder, "update"));
            AutoUpdate autoUpdate = Field<AutoUpdate>("ahAutoUpdate");
            string strDownload = Path.Combine(fixture.layout.strAppData, "GardeVik", "update", "ah_update.exe");
            // Reset in finally so later tests sharing the fixture see it false again.
            fixture.bAnswerYes = true;
            try
            {
                // A wrong MD5: refused after the download, and nothing is run.
                Serve("update/ah.update", Config("9.9.9.9", "0123456789abcdef0123456789abcdef"));
                Assert.True(Worker(() => autoUpdate.SetURLConfig(strSite + "/update/ah.update")));
                Assert.False(fixture.Run(f => autoUpdate.StartUpdate()));
                // The download stays at this path even when its hash is refused.
                Assert.Equal(setup, File.ReadAllBytes(strDownload));
                Assert.Contains(Requests(), r => r.StartsWith("POST /GardeVik-setup.exe"));

                // The right MD5 without GardeVikULauncher.exe: the install error, no update date.
                Serve("update/ah.update", Config("9.9.9.9", Md5(setup)));
                Assert.True(Worker(() => autoUpdate.SetURLConfig(strSite + "/update/ah.update")));
                // The test expects true although the launcher is missing, and ah_lastupdate stays
                // unset.
                Assert.True(fixture.Run(f => autoUpdate.StartUpdate()));
                Assert.Null(fixture.HKLMValue("ah_lastupdate"));
            }
            finally
            {
                fixture.bAnswerYes = false;
            }
        }

        [Fact]
        public void WebClientUsesTheProxyFromTheRegistry()
        {
            // A one-request proxy on loopback, which records the request line it is sent.
            TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            int iPort = ((IPEndPoint)proxy.LocalEndpoint).Port;
            // Accepts one connection, records its request line and replies with a body whose 7
            // bytes match "proxied".
            Task<string> requestLine = Task.Run(() =>
            {
                using (TcpClient connection = proxy.AcceptTcpClient())
                {
                    NetworkStream stream = connection.GetStream();
                    StreamReader reader = new StreamReader(stream);
                    string strLine = reader.ReadLine();
                    byte[] reply = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 7\r\nConnection: close\r\n\r\nproxied");
                    stream.Write(reply, 0, reply.Length);
                    return strLine;
                }
            });
            client::GardeVikServiceClient ahApps = Field<client::GardeVikServiceClient>("ahApps");
            // The proxy settings go through the service client; the 0 only gives Worker a result
            // to return.
            Worker(() => { ahApps.SetHKLMValue(@"SOFTWARE\GardeVik", "proxy_add", "127.0.0.1"); ahApps.SetHKLMValue(@"SOFTWARE\GardeVik", "proxy_port", iPort); ahApps.SetHKLMValue(@"SOFTWARE\GardeVik", "proxy_enabled", 1); return 0; });
            try
            {
                WebClientAH webClient = new WebClientAH();
                Assert.Equal("proxied", Worker(() => webClient.GetFile("http://www.vendor.example/update/ah.update", "")));
                // An absolute URI in the request line shows the call went through the proxy, so
                // the host name is never contacted.
                Assert.Equal("POST http://www.vendor.example/update/ah.update HTTP/1.1", requestLine.Result);
            }
            finally
            {
                // Only proxy_enabled is reset; the address and port values stay in the registry.
                Worker(() => { ahApps.SetHKLMValue(@"SOFTWARE\GardeVik", "proxy_enabled", 0); return 0; });
                proxy.Stop();
            }
        }
    }
}
