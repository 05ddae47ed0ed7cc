using System;

namespace DALTEDOR.Plugin
{
    /// <summary>
    /// Structure of a common plugin Interface.
    /// </summary>
    public interface IPluginData
    {
        /// <summary>
        /// Version uses System.Version, so add-ins are compared by numeric parts rather than by
        /// text.
        /// </summary>
        string Name { get; }
        Version Version { get; }
        string ServiceProviderInfo { get; }
    }
}
