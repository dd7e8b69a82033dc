/*
 * Runs the program as a Windows service that hosts the GardeVikService WCF endpoints, or, by one
 * command-line switch, installs and starts it, stops and uninstalls it, or hosts it in the
 * console. Main picks the mode. The setup paths use an AssemblyInstaller built from this assembly
 * and ServiceControllers bound to the service name, and each first checks whether the service
 * exists. Under the service control manager, OnStart and OnStop share the serviceHost and ahMutex
 * fields: OnStart opens a fresh host and creates the named mutex, and OnStop closes both and
 * clears them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;

namespace GardeVik
{
    class GardeVikWindowsService : ServiceBase
    {
        public ServiceHost serviceHost = null;
        public Mutex ahMutex = null;
        public GardeVikWindowsService()
        {
            // Same name that every ServiceController in this class looks up.
            ServiceName = "GardeVik Engine Free";
        }

        static bool IsInstalled()
        {
            // Reading Status throws when no service of this name is registered, so a failed read
            // means not installed; the status value itself is discarded.
            using (ServiceController controller = new ServiceController("GardeVik Engine Free"))
            {
                try
                {
                    ServiceControllerStatus status = controller.Status;
                }
                catch
                {
                    return false;
                }
                return true;
            }
        }

        static bool IsRunning()
        {
            using (ServiceController controller = new ServiceController("GardeVik Engine Free"))
            {
                // IsInstalled is checked first because reading Status on a missing service would
                // throw here.
                if (!IsInstalled()) return false;
                return (controller.Status == ServiceControllerStatus.Running);
            }
        }

        static AssemblyInstaller GetInstaller()
        {
            AssemblyInstaller installer = new AssemblyInstaller(typeof(GardeVikWindowsService).Assembly, null);
            // Gives each install or uninstall run a new install context instead of reusing an
            // existing one.
            installer.UseNewContext = true;
            return installer;
        }

        static void InstallService()
        {
            if (IsInstalled())
            {
                return;
            }
            try
            {
                using (AssemblyInstaller installer = GetInstaller())
                {
                    // The same state dictionary goes to Install, Commit and Rollback, so the later
                    // steps can read what Install recorded.
                    IDictionary state = new Hashtable();
                    try
                    {
                        installer.Install(state);
                        installer.Commit(state);
                    }
                    catch
                    {
                        try
                        {
                            // If Install or Commit fails, Rollback undoes the partial install; a
                            // failing Rollback is ignored, so the method returns quietly in every
                            // case.
                            installer.Rollback(state);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
        }

        static void UninstallService()
        {
            if (!IsInstalled())
            {
                return;
            }
            try
            {
                using (AssemblyInstaller installer = GetInstaller())
                {
                    IDictionary state = new Hashtable();
                    try
                    {
                        // Uninstall runs alone on an empty state, with no Commit or Rollback step.
                        installer.Uninstall(state);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        static void StartService()
        {
            if (!IsInstalled()) return;
            using (ServiceController controller = new ServiceController("GardeVik Engine Free"))
            {
                try
                {
                    if (controller.Status != ServiceControllerStatus.Running)
                    {
                        controller.Start();
                        // Start is sent only when the service is not already running;
                        // WaitForStatus then blocks up to 60 seconds, and a timeout lands in the
                        // catch below.
                        controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(60));
                    }
                }
                catch
                {
                }
            }
        }

        static void StopService()
        {
            if (!IsInstalled()) return;
            using (ServiceController controller = new ServiceController("GardeVik Engine Free"))
            {
                try
                {
                    if (controller.Status != ServiceControllerStatus.Stopped)
                    {
                        controller.Stop();
                        // Stopping waits at most 10 seconds, far less than starting.
                        controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Console mode hosts the same contract in this process, prints the assembly version and
        /// each listener URI, and keeps the host open until Enter is pressed; leaving the using
        /// block closes it.
        /// </summary>
        public static void StartNoService()
        {
            Type serviceType = typeof(GardeVikService);
            using (ServiceHost serviceHost = new ServiceHost(serviceType))
            {
                serviceHost.Open();
                System.Reflection.Assembly assem = System.Reflection.Assembly.GetExecutingAssembly();
                Console.WriteLine("\n-------------------");
                Console.WriteLine("GardeVik v{0}", assem.GetName().Version.ToString());
                Console.WriteLine("-------------------\n");
                foreach (System.ServiceModel.Dispatcher.ChannelDispatcher uri in serviceHost.ChannelDispatchers)
                {
                    Console.WriteLine("+ {0}", uri.Listener.Uri.ToString());
                }
                Console.WriteLine();
                Console.WriteLine("Press <ENTER> to exit");
                Console.ReadLine();
            }
        }

        public static void Main(string[] args)
        {
            // No arguments means the service control manager launched the process; any other
            // argument count, or an unknown switch, exits without doing anything.
            if (args.Length == 0)
            {
                ServiceBase.Run(new ServiceBase[] { new GardeVikWindowsService() });
            }
            else if (args.Length == 1)
            {
                switch (args[0])
                {
                    case "-i":
                        InstallService();
                        StartService();
                        break;
                    case "-u":
                        // The service is stopped before it is uninstalled, so a running instance
                        // is shut down first.
                        StopService();
                        UninstallService();
                       break;
                    case "-c": StartNoService(); break;
                    default:
                        break;
                }
            }
        }

        protected override void OnStart(string[] args)
        {
            // A host left from an earlier start is closed before a new one is opened on the same
            // endpoints.
            if (serviceHost != null)
            {
                serviceHost.Close();
            }
            serviceHost = new ServiceHost(typeof(GardeVikService));
            serviceHost.Open();

            // A failure to create the mutex is ignored, so the service keeps running without it.
            try
            {
                // Its existence tells the client that the engine runs. It is not owned, since
                // OnStop runs on another thread than OnStart and closes it there.
                ahMutex = new Mutex(false, "Global\\GardeVikServiceFree_Lock");
            }
            catch { }
        }

        protected override void OnStop()
        {
            if (serviceHost != null)
            {
                serviceHost.Close();
                serviceHost = null;
            }
            // Closing the handle lets the named mutex disappear once no other process holds it.
            if (ahMutex != null)
            {
                ahMutex.Close();
                ahMutex = null;
            }
        }
    }
}
