/*
 * A WebClient that posts the stored user and license values to a URL. It either returns the
 * response as UTF-8 text or writes the raw bytes to a file, and returns an empty string on a
 * failed request. Proxy settings are read from HKLM\SOFTWARE\GardeVik at construction. SetProxy
 * and UnsetProxy can replace them later. The stored proxy password is kept in DPAPI-protected,
 * Base64-encoded form through the two static helpers.
 */
using System;
using System.Net;
using Microsoft.Win32;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace GardeVik
{
    public class WebClientAH : WebClient
    {
        //PRIVATE FIELDS -------------------------------------------------------
        private string strUser = "";
        /// <summary>
        /// Both stay empty until SetCredentials receives two non-empty values; they are posted as
        /// "usr" and "lic".
        /// </summary>
        private string strLicense = "";
        //PUBLIC FUNCTIONS -----------------------------------------------------
        public WebClientAH()
        {
            // Proxy is cleared first, so every early false return from CheckProxy leaves requests
            // going direct.
            Proxy = null;
            CheckProxy();                       // чтение информации о настройках прокси
                                                // при работе программы с прокси
        }
        //-----------------------------------------------------------------------
        private bool CheckProxy()
        {
            // The constructor ignores the return value; true only means a proxy was installed.
            int proxyEnabled = 0;
            int proxyPort = 0;
            string proxyUserName = "";
            string proxyUserPwd = "";
            string proxyHost = "";
            string proxyUri = "";

            // A missing key means no proxy.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\GardeVik");
            if (regKey == null) return false;

            using (regKey)
            {
                // The casts require proxy_enabled and proxy_port to be DWORD values and the others
                // to be strings. Any other type throws InvalidCastException out of the
                // constructor.
                proxyEnabled = (int)regKey.GetValue("proxy_enabled", 0);
                if (proxyEnabled == 0) return false;

                proxyHost = (string)regKey.GetValue("proxy_add", "");
                if (proxyHost == "") return false;

                proxyPort = (int)regKey.GetValue("proxy_port", 0);
                if (proxyPort == 0) return false;

                proxyUserName = (string)regKey.GetValue("proxy_user", "");
                proxyUserPwd = UnprotectPassword((string)regKey.GetValue("proxy_pwd", ""));
            }

            // A host of "proxy.local" and port 8080 gives "proxy.local:8080".
            proxyUri = String.Format("{0}:{1}", proxyHost, proxyPort);

            Proxy = new WebProxy(proxyUri);
            // Credentials are attached only with a user name; the password may be empty.
            if (proxyUserName != "")
                Proxy.Credentials = new NetworkCredential(proxyUserName, proxyUserPwd);

            return true;
        }
        //-----------------------------------------------------------------------
        //опциональная задача параметров прокси
        public void SetProxy(string hostName, int portNum, string userName, string userPwd)
        {
            string proxyUri = "";
            // Host and port are both required; either one missing means a direct connection.
            if (hostName != "" && portNum != 0)
            {
                proxyUri = String.Format("{0}:{1}", hostName, portNum);
            }
            else
            {
                // No host or no port: requests go direct, as in CheckProxy.
                Proxy = null;
                return;
            }
            Proxy = new WebProxy(proxyUri);

            if (userName != "")
                Proxy.Credentials = new NetworkCredential(userName, userPwd);
        }
        //-----------------------------------------------------------------------
        // The proxy password is stored encrypted for the current user (DPAPI), so other local
        // users cannot read it from the machine-wide key. Empty stays empty, and a value stored
        // in plain text before is read as it is.
        public static string ProtectPassword(string userPwd)
        {
            // Empty maps to empty, matching the empty check in UnprotectPassword so the pair
            // round-trips.
            if (userPwd == "") return "";
            // Base64 turns the protected bytes into text that fits a registry string value.
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(userPwd), null, DataProtectionScope.CurrentUser));
        }
        //-----------------------------------------------------------------------
        public static string UnprotectPassword(string storedPwd)
        {
            if (storedPwd == "") return "";
            try
            {
                // FormatException means the text is not Base64. CryptographicException means it
                // cannot be decrypted, for example when another user protected it. In both cases
                // the stored text itself is returned.
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(storedPwd), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return storedPwd;
            }
        }
        //-----------------------------------------------------------------------
        public void UnsetProxy()
        {
            Proxy = null;
        }
        //-----------------------------------------------------------------------
        // опциональная установка логина-пароля
        public void SetCredentials(string strLogin, string strPassword)
        {
            // If either value is empty, the earlier credentials are kept unchanged.
            if (strLogin != "" && strPassword != "")
            {
                strUser = strLogin;
                strLicense = strPassword;
            }
        }
        //-----------------------------------------------------------------------
        private static bool ValidateRemoteCertificate(object sender, X509Certificate certificate,
                                                      X509Chain chain, SslPolicyErrors policyErrors)
        {
            // Accepts a server certificate only when chain and name checks report no errors.
            return policyErrors == SslPolicyErrors.None;
        }
        //-----------------------------------------------------------------------
        //метод загрузки файла с удаленного сайта
        public string GetFile(string urlFile, string filePath)
        {
            string res = "";
            StringBuilder sb = new StringBuilder();
            byte[] data = null;

            if (urlFile == "") return res;

            
            // Registered on the process-wide ServicePointManager, so it affects every HTTPS
            // request in the process. One more handler is added on every call.
            ServicePointManager.ServerCertificateValidationCallback +=
                 new RemoteCertificateValidationCallback(ValidateRemoteCertificate);

            try
            {
                // The POST body is sent without waiting for a 100-Continue reply; this is also a
                // process-wide setting.
                ServicePointManager.Expect100Continue = false;

                System.Collections.Specialized.NameValueCollection postKeys = new System.Collections.Specialized.NameValueCollection();
                postKeys.Add("usr", strUser);
                postKeys.Add("lic", strLicense);

                // Sends usr and lic as a form-encoded POST through the current Proxy and returns
                // the response body.
                data = UploadValues(urlFile, postKeys);
            }
            catch (WebException)
            {
                // A failed request gives the same empty result as an empty URL.
                return res;
            }

            
            // Without a path, the body is decoded as UTF-8 and returned.
            if (filePath == "")
            {
                // если путь к сохраняемому файлу не указан - возвращается
                // содержимое полученной страницы
                sb.Append(Encoding.UTF8.GetString(data));

                res = sb.ToString();
            }
            else
            {
                // указан путь к сохраняемому на HDD файлу
                try
                {
                    // FileMode.Create overwrites an existing file. Write errors are swallowed and
                    // "" is returned either way, so callers cannot tell a saved file from a failed
                    // write.
                    using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                    {
                        fs.Write(data, 0x00, data.Length);
                    }
                }
                catch (Exception)
                {
                }
            }
            return res;
        }
    }
}
