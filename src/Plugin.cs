/*
 * Plugin is a lazily created singleton that connects the add-in lifecycle in Outlook to a TAPI
 * call monitor and a contact monitor. The host calls Initialize first to set up logging, plugin
 * data, configuration and the TapiMonitor. OnConnection then starts contact monitoring and
 * subscribes to call state changes, OnStartupComplete hooks the Options dialog, and
 * OnDisconnection stops both monitors and saves settings. On each call state change, the handler
 * shows or hides the pick-up dialog around dial tone. For an offered call it looks up the caller
 * on a new thread and shows the contact or a NoUserFoundForm, and it journals received or missed
 * incoming calls according to settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;
using System.IO;

using Microsoft.Office.Interop.Outlook;

using JulMar.Atapi;

using log4net;

namespace DALTEDOR.Plugin
{
    public class Plugin
    {
        /// <summary>
        /// Assigned in Initialize, not when the type loads; the other methods log through it, so
        /// Initialize has to run before any of them.
        /// </summary>
        private static ILog s_logger;

        /// <summary>
        /// Set in Initialize; its Name is the notification form title and is passed to the options
        /// page control.
        /// </summary>
        private IPluginData m_pluginData;
        /// <summary>
        /// Created on the first read of Instance and returned on every later read.
        /// </summary>
        private static Plugin s_instance = null;

        /// <summary>
        /// Created in Initialize, then initialized, subscribed to and started in OnConnection, and
        /// stopped, unsubscribed and finalized in OnDisconnection.
        /// </summary>
        private TapiMonitor m_tapiMonitor;

        /// <summary>
        /// C-tor.
        /// </summary>
        private Plugin() 
        {
        }

        #region Public methods.

        /// <summary>
        /// The plugin data goes to ApplicationInformation before AppConfiguration initializes and
        /// before AppConfigPath is read. log4net is then configured from that file and watches it,
        /// so edits to the file change logging while the plugin runs. The TapiMonitor is only
        /// created here; OnConnection starts it.
        /// </summary>
        public void Initialize()
        {
            try
            {
                // The logger is taken first, so the catch block below can log whatever fails. It
                // writes through the configuration that log4net gets further down.
                s_logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

                m_pluginData = new DALTEDOR.Plugin.Omega.OmegaPluginData();

                ApplicationInformation.Instance.Initialize(m_pluginData);
                AppConfiguration.Instance.Initialize();

                // Check for appconfg.xml
                FileInfo fileInfo = new FileInfo(ApplicationInformation.Instance.AppConfigPath);
                log4net.Config.XmlConfigurator.ConfigureAndWatch(fileInfo);

                if (s_logger.IsDebugEnabled)
                {
                    s_logger.Debug(/*Method here*/"Initialize");
                }

                m_tapiMonitor = new TapiMonitor();

            }
            catch (System.Exception ex)
            {
                if (s_logger.IsErrorEnabled)
                {
                    s_logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// application is handed to ContactMonitor. The contact monitor is started before the TAPI
        /// event is subscribed, so the call handlers that use it only run once it is running.
        /// </summary>
        public void OnConnection(object application)
        {
            try
            {
                if (s_logger.IsDebugEnabled)
                {
                    s_logger.Debug(/*Method here*/"OnConnection");
                }
                
                ContactMonitor.Instance.Initialize(application);

                ContactMonitor.Instance.StartMainThread();

                // Tapi related
                m_tapiMonitor.Initialize();
                // Subscribed after the monitor is initialized and before StartMonitoring, so
                // events from the start of monitoring reach m_tapiMonitor_CallChangedState.
                m_tapiMonitor.CallChangedState += m_tapiMonitor_CallChangedState;
                m_tapiMonitor.StartMonitoring();

            }
            catch (System.Exception ex)
            {
                if (s_logger.IsErrorEnabled)
                {
                    s_logger.Error(ex);
                }
            }
            
        }

        /// <summary>
        /// Tears down in roughly the reverse order of OnConnection, TAPI first and then the contact
        /// monitor. Saving settings has its own try block, so a failure during teardown does not
        /// stop the settings from being saved.
        /// </summary>
        public void OnDisconnection()
        {
            if (s_logger.IsDebugEnabled)
            {
                s_logger.Debug(/*Method here*/"OnDisconnection");
            }

            // Cleanup
            try
            {
                m_tapiMonitor.StopMonitoring();
                // Unsubscribing stops further call events from reaching this instance after
                // monitoring stops.
                m_tapiMonitor.CallChangedState -= m_tapiMonitor_CallChangedState;
                m_tapiMonitor.Finalize();

                ContactMonitor.Instance.StopContactsMonitoring();
                ContactMonitor.Instance.StopFolderMonitoring();
                ContactMonitor.Instance.StopMonitoring();
                ContactMonitor.Instance.Finalize();

            }
            catch (System.Exception ex)
            {
                if (s_logger.IsErrorEnabled)
                {
                    s_logger.Error(ex);
                }
            }

            try
            {
                // Persists the settings that the call handlers read, such as Listen, MissedCalls
                // and ReceivedCalls.
                DALTEDOR.Plugin.Properties.Settings.Default.Save();
            }
            catch (System.Exception ex)
            {
                if (s_logger.IsErrorEnabled)
                {
                    s_logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Uses ContactMonitor.Instance.Application, so OnConnection has to have initialized the
        /// contact monitor first.
        /// </summary>
        public void OnStartupComplete()
        {
            try
            {
                if (s_logger.IsDebugEnabled)
                {
                    s_logger.Debug(/*Method here*/"OnStartupComplete");
                }

                // Outlook raises OptionsPagesAdd each time its Options dialog opens, and the
                // handler puts the plugin's page into it.
                ContactMonitor.Instance.Application.OptionsPagesAdd += new ApplicationEvents_11_OptionsPagesAddEventHandler(app_OptionsPagesAdd);
            }
            catch (System.Exception ex)
            {
                if (s_logger.IsErrorEnabled)
                {
                    s_logger.Error(ex);
                }
            }
        }

        #endregion
        #region Private methods.

        /// <summary>
        /// Each time the event fires, a new OptionPageControl is created, titled with the plugin
        /// name and added to the pages Outlook passes in.
        /// </summary>
        void app_OptionsPagesAdd(PropertyPages propertyPages)
        {
            if (s_logger.IsDebugEnabled)
            {
                s_logger.Debug(/*Method here*/"app_OptionsPagesAdd");
            }

            try
            {
                // No title is set neither for the outlook page, so in the inner page there is no title as well.
                OptionPageControl page = new OptionPageControl(Plugin.Instance.PluginData.Name);
                propertyPages.Add(page, "Title, but it doesn't work.");
            }
            catch (System.Exception ex)
            {
                if (s_logger.IsErrorEnabled)
                {
                    s_logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Returns ContactNotFound unless a contact chart is displayed. It first tries
        /// FindContactsByNumber and, on a hit, each match in turn until one displays Successful.
        /// Otherwise it reuses callInfo.Contact from an earlier lookup when still valid, or falls
        /// back to an Outlook search. callInfo.Contact ends as the displayed contact or null.
        /// display is passed straight to DisplayOutlookContactChart: true from the offering path,
        /// false from the background lookup.
        /// </summary>
        private DisplayChartState GetContact(CallInfo callInfo, bool display)
        {
            if (s_logger.IsDebugEnabled)
            {
                s_logger.Debug(/*method name*/"GetContact");
            }
            // Returned as is when no contact is found, or when an exception stops the method
            // before any display succeeds.
            DisplayChartState result = DisplayChartState.ContactNotFound;
            try
            {

                Dictionary<Contact, Folder> contactsWithFolders;
                bool found =  ContactMonitor.Instance.FindContactsByNumber(callInfo.Call.CallerId, out contactsWithFolders);

                #region #### Debug
                if (s_logger.IsDebugEnabled)
                {
                    s_logger.DebugFormat("CallChangedStateToOfferingThreadHandler: callerId = {0}, found = {1}", callInfo.Call.CallerId, found);
                }
                #endregion

                if (found)
                {
                    try
                    {
                        // After one entry returns Successful, the remaining entries are passed
                        // over. With three matches where the second succeeds, the third is skipped
                        // and callInfo.Contact holds the second.
                        foreach (KeyValuePair<Contact, Folder> contactWithFolder in contactsWithFolders)
                        {
                            if (result != DisplayChartState.Successful)
                            {
                                Contact contact = contactWithFolder.Key;
                                Folder folder = contactWithFolder.Value;

                                #region #### Debug
                                if (s_logger.IsDebugEnabled)
                                {
                                    s_logger.DebugFormat("CallChangedStateToOfferingThreadHandler: before contact chart shown time = {0}",
                                        DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffffK"));
                                }
                                #endregion

                                result = ContactMonitor.Instance.DisplayOutlookContactChart(contact, folder, display);

                                // A failed display clears callInfo.Contact, so the else branch on
                                // a later state change does not reuse a contact that could not be
                                // shown.
                                callInfo.Contact = (result == DisplayChartState.Successful) ? contactWithFolder.Key : null;

                                #region #### Debug
                                if (s_logger.IsDebugEnabled)
                                {
                                    s_logger.DebugFormat("CallChangedStateToOfferingThreadHandler: after contact chart shown time = {0}",
                                        DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffffK"));
                                }
                                #endregion
                                
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        if (s_logger.IsErrorEnabled)
                        {
                            s_logger.Error(ex);
                        }
                    }
                }
                else
                {
                    // Not found in the sharedContactsWithFolders dictionary.

                    Contact contact = null;
                    Folder folder = null;
                    bool valid = false;
                    bool contactAvailable = false;

                    if (callInfo.Contact != null)
                    {
                        contact = callInfo.Contact;
                        // The remembered contact counts only with a folder from the lookup; else it
                        // is not valid and the Outlook search below runs.
                        valid = contactsWithFolders.TryGetValue(callInfo.Contact, out folder)
                            && ContactMonitor.Instance.IsContactValid(contact, folder);
                        // Marks the remembered contact as usable; if it is not valid, the Outlook
                        // search below overwrites this flag with its own result.
                        contactAvailable = true;

                        if (s_logger.IsDebugEnabled)
                        {
                            s_logger.DebugFormat("GetContact: callInfo.Contact \"{0}\", valid = {1}", callInfo.Contact.FullName, valid);
                        }
                    }

                    if (!valid)
                    {
                        #region #### Debug
                        if (s_logger.IsDebugEnabled)
                        {
                            s_logger.DebugFormat("Before calling Outlook find method: {0}",
                                DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffffK"));
                        }
                        #endregion

                        // The search result replaces contactAvailable, so a remembered contact
                        // that is not valid is only shown if Outlook itself finds a contact for
                        // the number.
                        contactAvailable = ContactMonitor.Instance.FindOutlookContactByNumber(callInfo.Call.CallerId, out contact, out folder);

                        #region #### Debug
                        if (s_logger.IsDebugEnabled)
                        {
                            s_logger.DebugFormat("After calling Outlook find method: {0}",
                               DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffffK"));
                        }
                        #endregion
                    }

                    if (contactAvailable)
                    {
                        #region #### Debug
                        if (s_logger.IsDebugEnabled)
                        {
                            s_logger.DebugFormat("Before calling display contact chart: {0}",
                                DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffffK"));
                        }
                        #endregion

                        result = ContactMonitor.Instance.DisplayOutlookContactChart(contact, folder, display);

                        #region #### Debug
                        if (s_logger.IsDebugEnabled)
                        {
                            s_logger.DebugFormat("After calling display contact chart: {0}",
                               DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffffK"));
                        }
                        #endregion

                        // Remembered on the CallInfo, so a later state change of the same call can
                        // reuse it through the valid check above.
                        callInfo.Contact = (result == DisplayChartState.Successful) ? contact : null;
                    }
                }

            }
            catch (System.Exception ex)
            {
                if (s_logger.IsErrorEnabled)
                {
                    s_logger.Error(ex);
                }
            }
            return result;
        }



        #region Events

        /// <summary>
        /// Runs on its own thread with the CallInfo as argument and always asks GetContact to
        /// display. A NoUserFoundForm is shown only when the result is ContactNotFound and the
        /// NoUserFoundNotification setting is on; the call is then marked WasOffered.
        /// </summary>
        private void CallChangedStateToOfferingThreadHandler(object args)
        {
            if (s_logger.IsDebugEnabled)
            {
                s_logger.Debug(/*method name*/"CallChangedStateToOfferingThreadHandler");
            }

            try
            {
                CallInfo callInfo = args as CallInfo;

                DisplayChartState resultState = GetContact(callInfo, true);

                if( resultState == DisplayChartState.ContactNotFound 
                    && DALTEDOR.Plugin.Properties.Settings.Default.NoUserFoundNotification  )
                {
                    if (s_logger.IsDebugEnabled)
                    {
                        s_logger.Debug(/*method name*/"Item was not found. Notification is enabled.");
                    }

                    if (s_logger.IsDebugEnabled)
                    {
                        s_logger.DebugFormat("CallChangedStateToOfferingThreadHandler: NoUserFoundForm was not shown yet, callInfo.Call.Id = 0x{0:x}", 
                            callInfo.Call.Id);
                    }

                    callInfo.WasOffered = true;

                    NoUserFoundForm frm = new NoUserFoundForm();

                    // Puts the form in the bottom-right corner of the primary working area. With a
                    // working area ending at right 1920 and bottom 1040 and a 300 by 120 form, the
                    // location is (1620, 920).
                    frm.Location = new Point
                    (
                        Screen.PrimaryScreen.WorkingArea.Right - frm.Width,
                        Screen.PrimaryScreen.WorkingArea.Bottom - frm.Height
                    );

                    if (s_logger.IsDebugEnabled)
                    {
                        s_logger.DebugFormat("x = {0}, y =  {1}", frm.Location.X, frm.Location.Y);
                    }

                    frm.Number = callInfo.Call.CallerId;
                    // The modal loop runs on this worker thread, so the wait is confined to the
                    // thread started for the call.
                    frm.ShowDialog(); // This blocks until the window closes...
                }
            }
            catch (System.Exception ex)
            {
                if (s_logger.IsErrorEnabled)
                {
                    s_logger.Error(ex);
                }
            }

        }

        /// <summary>
        /// Shows the pick-up dialog on a change from Unknown to Dialtone and hides it on any change
        /// away from Dialtone. It then acts on the call's current state: a lookup for Offering, and
        /// journal entries for Connected and Idle.
        /// </summary>
        private void m_tapiMonitor_CallChangedState(CallInfo callInfo)
        {
            if (s_logger.IsDebugEnabled)
            {
                s_logger.Debug(/*Method here*/"m_tapiMonitor_CallChangedState");
            }


            try
            {
                #region #### debug info

                if (s_logger.IsDebugEnabled)
                {
                    s_logger.DebugFormat("m_tapiMonitor_CallChangedState: callInfo.Args.OldCallState = {0}, callInfo.Args.CallState = {1}",
                        callInfo.Args.OldCallState, callInfo.Args.CallState);
                }
                #endregion

                if ( callInfo.Args.OldCallState == CallState.Unknown && callInfo.Args.CallState == CallState.Dialtone )
                {
                    if (s_logger.IsDebugEnabled)
                    {
                        s_logger.Debug(/*Method here*/"Show the PickUpForm");
                    }
                    // This does work, because the show dialog call is not blocking...
                    DALTEDOR.Plugin.Omega.PickUpForm.Instance.ShowPickUpDialog();
                }

                if (callInfo.Args.OldCallState == CallState.Dialtone)
                {
                    if (s_logger.IsDebugEnabled)
                    {
                        s_logger.Debug(/*Method here*/"Hide the PickUpForm");
                    }
                    DALTEDOR.Plugin.Omega.PickUpForm.Instance.HidePickUpDialog();
                }

                // Switches on callInfo.Call.CallState, the call's current state, not on
                // Args.CallState from the event.
                switch (callInfo.Call.CallState)
                {
                    case CallState.Offering:
                        {
                            // With Listen off, only the Offering lookup is skipped; journaling in
                            // the other cases still runs.
                            if (!DALTEDOR.Plugin.Properties.Settings.Default.Listen)
                            {
                                return;
                            }

                            // A new thread per offered call keeps the lookup and the modal form
                            // off the thread that raised the event.
                            Thread thread = new Thread(CallChangedStateToOfferingThreadHandler);
                            thread.Start(callInfo);
                        }
                    	break;

                    case CallState.Connected:
                        // A received call is journaled with false when it is incoming,
                        // ReceivedCalls is on and WasConnected is set.
                        if( callInfo.Incoming 
                            && DALTEDOR.Plugin.Properties.Settings.Default.ReceivedCalls
                            && callInfo.WasConnected)
                        {
                            ContactMonitor.Instance.SaveCallJournalEntry(callInfo, false);
                        }
                        break;

                    case CallState.Idle:
                        // A missed call is journaled with true when it is incoming, MissedCalls is
                        // on and it never connected.
                        if( callInfo.Incoming 
                            && DALTEDOR.Plugin.Properties.Settings.Default.MissedCalls 
                            && !callInfo.WasConnected)
                        {
                            ContactMonitor.Instance.SaveCallJournalEntry(callInfo, true);
                        }
                        break;
                }
            }
            catch (System.Exception ex)
            {
                if( s_logger.IsErrorEnabled )
                {
                    s_logger.Error(ex);
                }
            }
            
        }

        /// <summary>
        /// With Listen off it returns before starting any thread. When queued is true, a lookup
        /// without display runs on a new thread; otherwise the full offering path runs there, with
        /// display and the not-found notification.
        /// </summary>
        void m_tapiMonitor_CallInfoChanged(object sender, CallInfo callInfo, bool queued)
        {
            #region #### Debug
            if (s_logger.IsDebugEnabled)
            {
                s_logger.Debug(/*method name*/"m_tapiMonitor_CallInfoChanged");
            }
            #endregion

            try
            {
                /* Queued indicates if a call to get the contact should be made in when processing a new call */

                if (!DALTEDOR.Plugin.Properties.Settings.Default.Listen)
                {
                    if (s_logger.IsDebugEnabled)
                    {
                        s_logger.DebugFormat("m_tapiMonitor_CallInfoChanged: Listen = false");
                    }
                    return;
                }

                if ( queued )
                {
                    Thread callDetailThread = new Thread(GetContactThreadHandler);
                    callDetailThread.Start(callInfo);
                }
                else
                {
                    /* Also pickup form hide/show must be moved to another thread, because it's blocking even the outlook inspector rendering... */
                    Thread callOfferedThread = new Thread(CallChangedStateToOfferingThreadHandler);
                    callOfferedThread.Start(callInfo);
                }
            }
            catch (System.Exception ex)
            {
                if( s_logger.IsErrorEnabled )
                {
                    s_logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// The display state returned by GetContact is discarded; the lookup's only effect is what
        /// it leaves in callInfo.Contact.
        /// </summary>
        private void GetContactThreadHandler(object data)
        {
            if (s_logger.IsDebugEnabled)
            {
                s_logger.DebugFormat(/*Method name*/"GetContactThreadHandler");
            }

            try
            {
                CallInfo callInfo = data as CallInfo;
                GetContact(callInfo, false);
            }
            catch (System.Exception ex)
            {
                if (s_logger.IsErrorEnabled)
                {
                    s_logger.Error(ex);
                }
            }
        }
        #endregion
        #endregion

        #region Public properties.
        /// <summary>
        /// Retrieve this controle's instance.
        /// </summary>
        public static Plugin Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new Plugin();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// Null until Initialize has run.
        /// </summary>
        public IPluginData PluginData
        {
            get { return m_pluginData; }
        }

        #endregion
    }
}
