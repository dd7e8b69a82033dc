extern alias engine;
extern alias client;

using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using MainForm = client::GardeVik.MainForm;

namespace GardeVik.Tests
{
    /// <summary>
    /// Hosts the engine on its real endpoint, holds its mutex, and starts one MainForm as
    /// Program does, on a UI thread of its own. Calls go to that thread; the message boxes that
    /// the settings pages raise are closed as they come.
    /// </summary>
    public class ClientFixture : IDisposable
    {
        public Layout layout = new Layout();
        public MainForm mainForm;
        /// <summary>Whether a Yes/No message box is answered Yes rather than closed.</summary>
        public bool bAnswerYes = false;
        private ServiceHost serviceHost;
        private Mutex engineMutex;
        private Thread uiThread;

        public ClientFixture()
        {
            Environment.SetEnvironmentVariable("APPDATA", layout.strAppData);
            Environment.SetEnvironmentVariable("USERPROFILE", layout.strUserProfile);
            Environment.SetEnvironmentVariable("WINDIR", layout.strWinDir);
            Environment.SetEnvironmentVariable("ProgramFiles", layout.strProgramFiles);
            Environment.SetEnvironmentVariable("CommonProgramFiles", layout.strCommonProgramFiles);
            layout.Prefs("# Mozilla User Preferences\nuser_pref(\"app.update.enabled\", false);\n");

            engineMutex = new Mutex(true, "Global\\GardeVikServiceFree_Lock");
            // Opened outside xunit's synchronization context, as the engine opens it, so that its
            // calls are not queued behind the test that waits for them.
            SynchronizationContext testContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            serviceHost = new ServiceHost(typeof(engine::GardeVik.GardeVikService));
            serviceHost.Open();
            SynchronizationContext.SetSynchronizationContext(testContext);

            ManualResetEvent started = new ManualResetEvent(false);
            Exception startError = null;
            uiThread = new Thread(() =>
            {
                try
                {
                    WindowsFormsSynchronizationContext.AutoInstall = false;
                    mainForm = new MainForm();
                    mainForm.Show();
                    SynchronizationContext.SetSynchronizationContext(new UiThreadContext(mainForm));
                }
                catch (Exception ex)
                {
                    startError = ex;
                }
                started.Set();
                if (startError == null)
                {
                    Application.Run();
                }
            });
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.IsBackground = true;
            uiThread.Start();
            started.WaitOne();
            if (startError != null)
            {
                throw startError;
            }
        }

        /// <summary>Runs a call on the UI thread, closing any message box it opens.</summary>
        public T Run<T>(Func<MainForm, T> call)
        {
            bool bDone = false;
            System.Threading.Timer closer = new System.Threading.Timer(state =>
            {
                if (!bDone)
                {
                    mainForm.BeginInvoke((Action)CloseDialogs);
                }
            }, null, 300, 300);
            try
            {
                return (T)mainForm.Invoke(call, mainForm);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
            finally
            {
                bDone = true;
                closer.Dispose();
            }
        }

        private void CloseDialogs()
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form.Modal)
                {
                    if (bAnswerYes)
                    {
                        form.DialogResult = DialogResult.Yes;
                        return;
                    }
                    form.Close();
                    return;
                }
            }
        }

        public object HKLMValue(string strName)
        {
            RegistryKey rKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GardeVik");
            object value = rKey.GetValue(strName);
            rKey.Close();
            return value;
        }

        /// <summary>
        /// Waits for the form's scan worker to end. Its completion handler runs on the UI thread
        /// too, so it has run when the worker reads as idle there.
        /// </summary>
        public void WaitForScan()
        {
            FieldInfo scannerWorker = typeof(MainForm).GetField("scannerWorker", BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < 600 && Run(f => ((BackgroundWorker)scannerWorker.GetValue(f)).IsBusy); i++)
            {
                Thread.Sleep(200);
            }
        }

        public void Dispose()
        {
            serviceHost.Close();
            engineMutex.ReleaseMutex();
            layout.Dispose();
        }
    }

    /// <summary>
    /// The UI thread's context. Mono's HttpWebRequest posts its continuations to the caller's
    /// context, so a synchronous WCF call on a thread with the WinForms context waits for a
    /// continuation queued behind it. This context takes the form's BackgroundWorker events to
    /// the UI thread, as the WinForms context does, and every other continuation to the pool.
    /// </summary>
    public class UiThreadContext : SynchronizationContext
    {
        private Control uiControl;

        public UiThreadContext(Control control)
        {
            uiControl = control;
        }

        public override void Post(SendOrPostCallback callback, object state)
        {
            if (callback.Method.DeclaringType.Namespace == "System.ComponentModel")
            {
                uiControl.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        callback(state);
                    }
                    catch (Exception)
                    {
                        // As under Mono's WinForms context: the pages' script calls fail here.
                    }
                }));
            }
            else
            {
                ThreadPool.QueueUserWorkItem(s => callback(s), state);
            }
        }

        public override void Send(SendOrPostCallback callback, object state)
        {
            uiControl.Invoke(callback, state);
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }

    [CollectionDefinition("Client")]
    public class ClientCollection : ICollectionFixture<ClientFixture>
    {
    }
}
