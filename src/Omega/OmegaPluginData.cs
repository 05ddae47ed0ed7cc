using System;

namespace DALTEDOR.Plugin.Omega
{
	/// <summary>
	/// Plugin data for the Omega TAPI service provider.
	/// </summary>
	public class OmegaPluginData : IPluginData
	{		
		/// <summary>
		/// Used to get the name of the plugin.
		/// </summary>
		public string Name
		{
			get { return "BRILEVIO® Omega Plugin for Outlook"; }
		}

		/// <summary>
		/// Version
		/// </summary>
		private Version m_version = new Version();

		/// <summary>
		/// Constructor
		/// </summary>
		public OmegaPluginData()
		{
			m_version = new Version(2, 1);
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
			get { return "BRILEVIO OMEGA"; }
		}

	}
}
