using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace GardeVik
{
    /// <summary>
    /// The installer that AssemblyInstaller runs for -i and -u: the engine as the automatic
    /// service "GardeVik Engine Free" under LocalSystem.
    /// </summary>
    [RunInstaller(true)]
    public class GardeVikInstaller : Installer
    {
        public GardeVikInstaller()
        {
            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();
            processInstaller.Account = ServiceAccount.LocalSystem;

            ServiceInstaller serviceInstaller = new ServiceInstaller();
            serviceInstaller.ServiceName = "GardeVik Engine Free";
            serviceInstaller.StartType = ServiceStartMode.Automatic;

            Installers.Add(processInstaller);
            Installers.Add(serviceInstaller);
        }
    }
}
