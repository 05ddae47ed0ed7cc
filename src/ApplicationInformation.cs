namespace DALTEDOR.Plugin {
	using System;
	using Microsoft.Win32;

	/// <summary>
	/// This class holds the values used to build the per-user configuration path.
	/// </summary>
	public class ApplicationInformation
	{ 
		private string m_applicationName = "Plugin";
		/// <summary>
		/// Until Initialize runs, the path uses the default name "Plugin".
		/// </summary>
		private string m_configurationFilename = "client.config";
		private string m_companyName = "BRILEVIO Telekomunikace a.s";
		/// <summary>
		/// ConfigFolder and AppDataPath both resolve to the roaming ApplicationData folder.
		/// </summary>
		private string m_configFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
        private string m_appDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

        private static ApplicationInformation s_information;

        /// <summary>
		/// Constructor.
        /// </summary>
        public ApplicationInformation() 
        {
        }

		public void Initialize(IPluginData data)
		{
			// ApplicationName takes the plugin's display name as it is, so that name must be valid
			// as a folder name.
			m_applicationName = data.Name;
		}

		/// <summary>
		/// The name of the application being run.
		/// </summary>
		public string ApplicationName
		{
			get { return m_applicationName; }
		}

		/// <summary>
		/// The filename of the .config file that should be used by the client.
		/// </summary>
		public string ConfigurationFilename
		{
			get { return m_configurationFilename; }
		}

		/// <summary>
		/// The company used in the client
		/// </summary>
		public string CompanyName
		{
			get { return m_companyName; }
		}

		/// <summary>
		/// The folder containing all the configuration files.
		/// </summary>
		public string ConfigFolder
		{
			get { return m_configFolder; }
		}

		/// <summary>
		/// The folder containing all application files
		/// </summary>
		public string AppDataPath
		{
			get { return m_appDataPath; }
		}

		/// <summary>
		/// Combined version of all elements used to create the config path.
		/// </summary>
		public string AppConfigPath
		{
			get { return ConfigFolder + @"\" + CompanyName + @"\" + ApplicationName + @"\" + ConfigurationFilename; }
		}

        /// <summary>
        /// Singleton instance of the information.
        /// </summary>
        public static ApplicationInformation Instance
        {
            get
            {
                // Instance is created lazily without a lock, and every caller shares the one
                // instance.
                if (s_information == null)
                    s_information = new ApplicationInformation();

                return s_information;
            }
        }
	}
}
