// Stand-in for the vendor's web site, the update and news server that the client asks with
// WebClientAH.GetFile: an HttpListener on 127.0.0.1 at the port given, serving the files of the
// folder given to GET and POST alike (404 for a missing file), and printing each request with
// its posted usr and lic. What it serves is the folder's content.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Web;

namespace VendorSite
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: VendorSite.exe <port> <folder>");
                return;
            }
            string strFolder = Path.GetFullPath(args[1]);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Serving {0} on http://127.0.0.1:{1}/", strFolder, args[0]);
            while (true)
            {
                Serve(listener.GetContext(), strFolder);
            }
        }

        private static void Serve(HttpListenerContext context, string strFolder)
        {
            NameValueCollection postKeys = new NameValueCollection();
            if (context.Request.HasEntityBody)
            {
                using (StreamReader reader = new StreamReader(context.Request.InputStream))
                {
                    postKeys = HttpUtility.ParseQueryString(reader.ReadToEnd());
                }
            }
            string strPath = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
            string strFile = Path.GetFullPath(Path.Combine(strFolder, strPath));
            bool bFound = strFile.StartsWith(strFolder + Path.DirectorySeparatorChar) && File.Exists(strFile);
            Console.WriteLine("{0} {1} usr={2} lic={3} -> {4}", context.Request.HttpMethod, context.Request.RawUrl,
                postKeys["usr"], postKeys["lic"], bFound ? 200 : 404);
            Console.Out.Flush();
            if (bFound)
            {
                byte[] data = File.ReadAllBytes(strFile);
                context.Response.ContentLength64 = data.Length;
                context.Response.OutputStream.Write(data, 0, data.Length);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            context.Response.Close();
        }
    }
}
