/*
 * Watches telephony lines through a TapiManager and keeps a table of active calls by call ID. It
 * turns the manager's new-call and state-change events into CallInfo objects and passes them to
 * CallChangedState subscribers. StartMonitoring subscribes the handlers and then monitors only
 * lines whose provider info equals the plugin's configured value. StopMonitoring closes those same
 * lines and unsubscribes, and Finalize shuts the manager down. A call enters the table on NewCall
 * or on its first state change, gets flags on Offering and Connected, and is removed on Idle. Info
 * changes are only logged.
 */
using System;
using System.Collections.Generic;

using JulMar.Atapi;
using log4net;
using System.Reflection;

namespace DALTEDOR.Plugin
{
    public class TapiMonitor
    {
        private static ILog s_logger;
        private TapiManager m_tapiManager;

        public delegate void CallChangedStateDelegate(CallInfo callInfo);
        public event CallChangedStateDelegate CallChangedState;

        public delegate void CallInfoChangedDelegate(object sender, CallInfo callInfo, bool queued);
        public event CallInfoChangedDelegate CallInfoChanged;

        public TapiMonitor()
        {
            s_logger = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
            if (s_logger.IsDebugEnabled)
                s_logger.Debug("Constructor");
            // Constructing the manager only records the application name; Initialize below is the
            // call that sets it up.
            m_tapiManager = new TapiManager("Tapi application");
        }

        public void Initialize()
        {
            if (s_logger.IsDebugEnabled)
                s_logger.Debug("Initialize");
            m_tapiManager.Initialize();
        }

        public void Finalize()
        {
            if (s_logger.IsDebugEnabled)
                s_logger.Debug("Finalize");
            m_tapiManager.Shutdown();
        }

        public void StartMonitoring()
        {
            if (s_logger.IsDebugEnabled)
                s_logger.Debug("StartMonitoring");

            // The handlers are attached before any line is monitored, so events from the first
            // monitored line are not missed.
            m_tapiManager.CallStateChanged += new EventHandler<CallStateEventArgs>(m_tapiManager_CallStateChanged);
            m_tapiManager.CallInfoChanged += new EventHandler<CallInfoChangeEventArgs>(m_tapiManager_CallInfoChanged);
            m_tapiManager.NewCall += new EventHandler<NewCallEventArgs>(m_tapiManager_NewCall);

            if (s_logger.IsDebugEnabled)
                s_logger.DebugFormat("StartMonitor: ServiceProviderInfo = {0}", Plugin.Instance.PluginData.ServiceProviderInfo);

            foreach (TapiLine line in m_tapiManager.Lines)
            {
                if (s_logger.IsDebugEnabled)
                    s_logger.DebugFormat("StartMonitoring: Line Name = {0}, ProviderInfo = {1}", line.Name, line.Capabilities.ProviderInfo);

                // The provider string must match exactly; == on strings is ordinal and
                // case-sensitive. Lines that don't match are never monitored, so they produce no
                // events.
                if (line.Capabilities.ProviderInfo == Plugin.Instance.PluginData.ServiceProviderInfo)
                {
                    line.Monitor();
                }
            }
         }

        public void StopMonitoring()
        {
            if (s_logger.IsDebugEnabled)
                s_logger.Debug("StopMonitoring");
            foreach (TapiLine line in m_tapiManager.Lines)
            {
                if (s_logger.IsDebugEnabled)
                    s_logger.DebugFormat("Line Name: {0}", line.Name);
                // The same filter as in StartMonitoring, so only the lines that were monitored get
                // closed.
                if (line.Capabilities.ProviderInfo == Plugin.Instance.PluginData.ServiceProviderInfo)
                {
                    line.Close();
                }
            }
            // Removing a new delegate instance works because delegates compare equal when their
            // target and method are the same.
            m_tapiManager.CallStateChanged -= new EventHandler<CallStateEventArgs>(m_tapiManager_CallStateChanged);
            m_tapiManager.CallInfoChanged -= new EventHandler<CallInfoChangeEventArgs>(m_tapiManager_CallInfoChanged);
            m_tapiManager.NewCall -= new EventHandler<NewCallEventArgs>(m_tapiManager_NewCall);
        }
        
        /// <summary>
        /// Shared by the NewCall and CallStateChanged handlers. It holds one CallInfo per call ID
        /// from the first event for that call until the call goes Idle.
        /// </summary>
        private Dictionary<Int64, CallInfo> m_calls = new Dictionary<Int64, CallInfo>();
        public void m_tapiManager_NewCall(object sender, NewCallEventArgs e)
        {
            if (s_logger.IsDebugEnabled)
                s_logger.DebugFormat("m_tapiManager_NewCall: Privilege = {0}", e.Privilege);
            
            try
            {
                if (s_logger.IsDebugEnabled)
                    s_logger.DebugFormat("m_tapiManager_NewCall: e.Call.Id = 0x{0:X}", e.Call.Id);
                CallInfo call = new CallInfo(e.Call);
                // The indexer overwrites any entry with the same ID, so a reused ID starts over
                // with a fresh CallInfo whose flags are reset to their defaults.
                m_calls[e.Call.Id] = call;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed here, so they never propagate back into the
                // manager's event dispatch.
                if (s_logger.IsErrorEnabled)
                    s_logger.Error("", ex);
            }
        }

        public void m_tapiManager_CallStateChanged(object sender, CallStateEventArgs e)
        {
            try
            {
                if (s_logger.IsDebugEnabled)
                    s_logger.DebugFormat("m_tapiManager_CallStateChanged: e.Call.Id = 0x{0:X}, e.CallState = {1}", e.Call.Id, e.CallState);
                
                CallInfo callInfo = null;
                // A call whose NewCall event was not seen is created here, so every state change,
                // even the first one seen, has a CallInfo to report.
                if (m_calls.ContainsKey(e.Call.Id))
                {
                    callInfo = m_calls[e.Call.Id];
                    callInfo.Args = e;
                } 
                else 
                {
                    callInfo = new CallInfo(e.Call);
                    callInfo.Args = e;
                    m_calls[e.Call.Id] = callInfo;
                }
                
                // Once the block above has run, the ID is always in the table, so each case below
                // works on the same object held in callInfo.
                switch (e.CallState)
                {
                    // Offering marks the call as incoming, and Connected records that it was
                    // answered. Neither case touches Missed, which stays as CallInfo initialized
                    // it unless a subscriber changes it.
                    case CallState.Offering:
                        if (m_calls.ContainsKey(e.Call.Id))
                        {
                            callInfo = m_calls[e.Call.Id];
                            callInfo.Incoming = true;
                        }
                        break;
                    case CallState.Connected:
                        if (m_calls.ContainsKey(e.Call.Id))
                        {
                            callInfo = m_calls[e.Call.Id];
                            callInfo.WasConnected = true;
                        }
                        break;
                    case CallState.Idle:
                        if (m_calls.ContainsKey(e.Call.Id))
                        {
                            if (s_logger.IsDebugEnabled)
                                s_logger.DebugFormat("m_tapiManager_CallStateChanged: removing call from collection. call.Id = 0x{0:x}", e.Call.Id);
                            // After removal, callInfo still refers to the object, so subscribers
                            // receive the Idle state together with the flags gathered earlier. A
                            // later event for the same ID would start a new CallInfo.
                            m_calls.Remove(e.Call.Id);
                        }
                        break;
                    default:
                        break;
                }

                // The event is null when nothing is subscribed. Subscribers run on the thread that
                // raised the manager's event, and any exception they throw is caught and logged
                // below.
                if (CallChangedState != null)
                {
                    CallChangedState(callInfo);
                }
            }
            catch (Exception ex)
            {	
                if (s_logger.IsErrorEnabled)
                    s_logger.Error("", ex);
            }
        }

        /// <summary>
        /// Only logs the changed caller and called identities; nothing in the call table is
        /// updated. Reading the call properties is wrapped in a try so a failure is only logged.
        /// </summary>
        public void m_tapiManager_CallInfoChanged(object sender, CallInfoChangeEventArgs e)
        {
            if (s_logger.IsDebugEnabled)
                s_logger.DebugFormat("m_tapiManager_CallInfoChanged: Cause = {0}", e.Change);
            try
            {
                if (s_logger.IsDebugEnabled)
                {
                    s_logger.DebugFormat("call info change: {0}", e.Change);
                    s_logger.DebugFormat("callerId: {0}", e.Call.CallerId);
                    s_logger.DebugFormat("callerName: {0}", e.Call.CallerName);
                    s_logger.DebugFormat("calledId: {0}", e.Call.CalledId);
                    s_logger.DebugFormat("calledName: {0}", e.Call.CalledName);
                }
            }
            catch (Exception ex)
            {	
                if (s_logger.IsErrorEnabled)
                    s_logger.Error("", ex);
            }
        }
    }
}
