// Stand-in for the COM add-in interface (Extensibility), which can't run here: only what Connect
// implements and what a host hands it.
using System;

namespace Extensibility
{
    public enum ext_ConnectMode
    {
        ext_cm_Startup,
    }

    public enum ext_DisconnectMode
    {
        ext_dm_HostShutdown,
    }

    public interface IDTExtensibility2
    {
        void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom);
        void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom);
        void OnAddInsUpdate(ref Array custom);
        void OnStartupComplete(ref Array custom);
        void OnBeginShutdown(ref Array custom);
    }
}
