/*
 * A lazily created single instance that, when initialized, puts a configuration file in place: if
 * nothing exists at ApplicationInformation.Instance.AppConfigPath, it copies the default file that
 * sits beside the executing assembly to that path. An existing file is never replaced.
 */
using System;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.IO;
using System.Reflection;
using System.Xml.Schema;
using log4net;

namespace DALTEDOR.Plugin
{
    public class AppConfiguration
    {
        private static ILog s_logger;

        private static AppConfiguration m_configuration;

        private AppConfiguration()
        {
            // The logger is static but only assigned here, so Initialize can only log once
            // Instance has built the object.
            s_logger = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
            if (s_logger.IsDebugEnabled)
                s_logger.Debug("Constructor");
        }

        public void Initialize()
        {
            if (s_logger.IsDebugEnabled)
                s_logger.Debug("Initialize");
            String path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // For example, an assembly in C:\App with ConfigurationFilename "app.config" gives
            // C:\App\app.config.
            String defaultConfig = path + '\\' + ApplicationInformation.Instance.ConfigurationFilename;
            // If neither the target nor the default file exists, nothing is created and no error
            // is raised.
            if (!File.Exists(ApplicationInformation.Instance.AppConfigPath))
            {
                if (File.Exists(defaultConfig))
                {
                    String directoryName = Path.GetDirectoryName(ApplicationInformation.Instance.AppConfigPath);
                    // This creates any missing parent folders and does nothing if they already
                    // exist, so the File.Copy below finds its target folder.
                    Directory.CreateDirectory(directoryName);
                    File.Copy(defaultConfig, ApplicationInformation.Instance.AppConfigPath);
                }
            }
        }

        public static AppConfiguration Instance
        {
            get
            {
                // The object is created on the first read, and every later read returns that same
                // object.
                if (m_configuration == null)
                {
                    m_configuration = new AppConfiguration();
                }
                return m_configuration;
            }
        }
    }
}
