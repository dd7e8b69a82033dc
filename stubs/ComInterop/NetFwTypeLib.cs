// Stand-in for the COM interop assembly NetFwTypeLib (the Windows firewall manager
// HNetCfg.FwMgr): only the members that WindowsApp calls. Off Windows no COM class is there.
namespace NetFwTypeLib
{
    public interface INetFwProfile
    {
        bool FirewallEnabled { get; set; }
        bool ExceptionsNotAllowed { get; set; }
        bool NotificationsDisabled { get; set; }
    }

    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { get; }
    }

    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }
    }
}
