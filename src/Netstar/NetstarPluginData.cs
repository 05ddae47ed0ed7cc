using System;

namespace DALTEDOR.Plugin.Netstar
{
    /// <summary>
    /// Plugin data for the NetStar TAPI service provider.
    /// </summary>
    public class NetstarPluginData : IPluginData
    {
        /// <summary>
        /// Version
        /// </summary>
        private Version m_version = new Version();

        /// <summary>
        /// Constructor
        /// </summary>
        public NetstarPluginData()
        {
            // The version is fixed at 2.1 here, and the field initializer's empty Version is
            // always replaced before any caller can read it.
            m_version = new Version(2, 1);
        }

        /// <summary>
        /// Used to get the name of the plugin.
        /// </summary>
        public string Name
        {
            // This display name is what ApplicationInformation.Initialize copies into
            // ApplicationName, so it ends up as a folder in the configuration path.
            get { return "BRILEVIO® NetStar Plugin for Outlook"; }
        }

        /// <summary>
        /// Used to get the version of the plugin.
        /// </summary>
        public Version Version
        {
            get { return m_version; }
        }

        /// <summary>
        /// Returns info about TAPI SP this plugin works with.
        /// </summary>
        public string ServiceProviderInfo
        {
            // This text describes the telephony service provider that this plugin is meant to work
            // with.
            get { return "BELLAVEX® - NETSTAR TSP Provider"; }
        }

    }

}
