namespace DALTEDOR.Plugin
{
    using Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Keeps the folder's cached contacts current through the Outlook Items events.
    /// </summary>
    public partial class Folder
    {
        /// <summary>
        /// Subscribes to the Items events. The folder thread calls this on every pass, so the
        /// handlers are added only the first time.
        /// </summary>
        public void StartMonitoring()
        {
            if (s_logger.IsDebugEnabled)
                s_logger.DebugFormat("StartMonitoring: name = {0}, started = {1}", m_name, m_monitoringStarted);

            if (m_monitoringStarted)
                return;

            try
            {
                m_items.ItemAdd += new ItemsEvents_ItemAddEventHandler(ItemAdded);
                m_items.ItemChange += new ItemsEvents_ItemChangeEventHandler(ItemChanged);
                m_items.ItemRemove += new ItemsEvents_ItemRemoveEventHandler(ItemRemoved);
                m_monitoringStarted = true;
            }
            catch (System.Exception e)
            {
                if (s_logger.IsErrorEnabled)
                    s_logger.Error(e);
            }
        }

        /// <summary>
        /// Unsubscribes from the Items events, if they were subscribed.
        /// </summary>
        public void StopMonitoring()
        {
            if (s_logger.IsDebugEnabled)
                s_logger.DebugFormat("StopMonitoring: name = {0}, started = {1}", m_name, m_monitoringStarted);

            if (!m_monitoringStarted)
                return;

            try
            {
                m_items.ItemAdd -= new ItemsEvents_ItemAddEventHandler(ItemAdded);
                m_items.ItemChange -= new ItemsEvents_ItemChangeEventHandler(ItemChanged);
                m_items.ItemRemove -= new ItemsEvents_ItemRemoveEventHandler(ItemRemoved);
                m_monitoringStarted = false;
            }
            catch (System.Exception e)
            {
                if (s_logger.IsErrorEnabled)
                    s_logger.Error(e);
            }
        }
    }
}
