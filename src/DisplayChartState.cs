/*
 * Defines the three outcome values a chart display can report.
 */
namespace DALTEDOR.Plugin
{
    public enum DisplayChartState
    {
        /// <summary>
        /// Being first, this is the enum's default value, zero.
        /// </summary>
        ContactNotFound,
        Successful,
        UnknownError,
    }
}
