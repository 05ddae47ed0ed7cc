namespace DALTEDOR.Plugin
{
    using System;
    using Extensibility;
    using System.Runtime.InteropServices;
    using log4net;
    using System.Reflection;

    /// <summary>
    /// Implements IDTExtensibility2 interface for the Outlook add-in so thatit can be registered as COM add-in
    /// </summary>
    [
        Guid("7D7AE506-ADD0-4E7E-AC8E-DA2CDDE63288"),
        ProgId("OM_TAPIOutlookPluginForPBX.Connect")
    ]
    public class Connect : IDTExtensibility2
    {
        /// <summary>
        /// Class logger implementation.
        /// </summary>
        private static ILog s_logger;

        /// <summary>
        /// The host application object
        /// </summary>
        private object applicationObject;

        /// <summary>
        /// The add-in instance
        /// </summary>
        private object addInInstance;

        /// <summary>
        /// Constructor
        /// </summary>
        public Connect()
        {
            try
            {
                // The logger is taken before Plugin.Instance.Initialize, so it exists for the catch
                // below and for the host's later calls even if Initialize throws. It writes
                // through the log4net configuration that Initialize sets up.
                s_logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

                // Retrieve the static instance of the plugin (this forces a construction of one if not yet constructed)
                // and give it a chance to perform any intialization. The order is critical here.
                Plugin.Instance.Initialize();

                if (s_logger.IsDebugEnabled)
                    s_logger.Debug("Constructor");
            }
            catch(Exception e)
            {
                if (s_logger != null && s_logger.IsErrorEnabled)
                    s_logger.Error(e);
            }
        }

        /// <summary>
        /// Implements OnConnection method of IDTExtensibility2 interface. It receives notification when add-in gets loaded.
        /// </summary>
        /// <param name="application">The Outlook.Application object</param>
        /// <param name="connectMode">ext_ConnectMode parameter</param>
        /// <param name="addInInst">Add-in instance</param>
        /// <param name="custom">State array</param>
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            // These references are kept for the whole lifetime of the add-in, but this class never
            // reads them again.
            applicationObject = application;
            addInInstance = addInInst;

            // All real connection work is delegated to the Plugin singleton, which receives the
            // host Outlook application object.
            Plugin.Instance.OnConnection(application);
        }

        /// <summary>
        /// Implements OnDisconnection method of IDTExtensibility2 interface. It receives notification before add-in gets unloaded.
        /// </summary>
        /// <param name="disconnectMode">ext_DisconnectMode parameter</param>
        /// <param name="custom">State array</param>
        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
            Plugin.Instance.OnDisconnection();
        }

        /// <summary>
        /// Implements OnAddInsUpdate method of IDTExtensibility2 interface. It receives notification when the collection of add-ins has changed.
        /// </summary>
        /// <param name="custom">State array</param>
        public void OnAddInsUpdate(ref Array custom)
        {
            if (s_logger.IsDebugEnabled)
                s_logger.Debug("OnAddInsUpdate");
        }

        /// <summary>
        /// Implements OnStartupComplete method of IDTExtensibility2 interface. It receives notification when the host application has been loaded and all add-ins are loaded. 
        /// This call to OnStartupComplete is only made if Connect was present when the host was started.
        /// </summary>
        /// <param name="custom">State array</param>
        public void OnStartupComplete(ref Array custom)
        {
            if (s_logger.IsDebugEnabled)
                s_logger.Debug("OnStartupComplete");

            // Plugin startup work waits until the host and every add-in have finished loading.
            Plugin.Instance.OnStartupComplete();
        }

        /// <summary>
        /// Implements OnBeginShutdown method of IDTExtensibility2 interface. It receives notification when the host application is about to be unloaded. 
        /// This call to OnBeginShutdown is only made if Connect was present when the host was started.
        /// </summary>
        /// <param name="custom">State array</param>
        public void OnBeginShutdown(ref Array custom)
        {
            if (s_logger.IsDebugEnabled)
                s_logger.Debug("OnBeginShutdown");
        }
    }
}
