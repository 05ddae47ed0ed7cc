// Stand-in for TAPI and the telephone system (JulMar.Atapi), which can't run here. Lines are
// registered process-wide with a name and a provider text; a host rings a line, takes it off-hook
// and moves its calls from state to state. Each manager that monitors a line gets that line's
// events, raised on the host's thread.
using System;
using System.Collections.Generic;

namespace JulMar.Atapi
{
    public enum CallState
    {
        Unknown,
        Idle,
        Offering,
        Dialtone,
        Connected,
    }

    public enum CallPrivilege
    {
        Monitor,
    }

    public enum CallInfoChangeTypes
    {
        CallerId,
    }

    public class NewCallEventArgs : EventArgs
    {
        internal NewCallEventArgs(TapiCall call)
        {
            Call = call;
        }

        public TapiCall Call { get; private set; }

        public CallPrivilege Privilege
        {
            // This stub always reports Monitor, whereas the library reports the privilege actually
            // held on the call, such as owner.
            get { return CallPrivilege.Monitor; }
        }
    }

    public class CallStateEventArgs : EventArgs
    {
        internal CallStateEventArgs(TapiCall call, CallState oldCallState)
        {
            Call = call;
            CallState = call.CallState;
            OldCallState = oldCallState;
        }

        public TapiCall Call { get; private set; }
        public CallState CallState { get; private set; }
        public CallState OldCallState { get; private set; }
    }

    public class CallInfoChangeEventArgs : EventArgs
    {
        internal CallInfoChangeEventArgs(TapiCall call, CallInfoChangeTypes change)
        {
            Call = call;
            Change = change;
        }

        public TapiCall Call { get; private set; }
        public CallInfoChangeTypes Change { get; private set; }
    }

    public class LineCapabilities
    {
        internal LineCapabilities(string providerInfo)
        {
            ProviderInfo = providerInfo;
        }

        public string ProviderInfo { get; private set; }
    }

    /// <summary>
    /// A manager's view of a registered line; it reports to its manager between Monitor and Close.
    /// </summary>
    public class TapiLine
    {
        internal TapiLine(string name, string providerInfo)
        {
            Name = name;
            Capabilities = new LineCapabilities(providerInfo);
        }

        public string Name { get; private set; }
        public LineCapabilities Capabilities { get; private set; }
        internal bool IsMonitored { get; private set; }

        /// <summary>
        /// This stub only marks the line for events. The library's Monitor opens the line with
        /// monitor privilege.
        /// </summary>
        public void Monitor()
        {
            IsMonitored = true;
        }

        public void Close()
        {
            IsMonitored = false;
        }
    }

    public class TapiCall
    {
        private static int s_lastId;
        private readonly string m_lineName;

        internal TapiCall(string lineName, string callerId)
        {
            m_lineName = lineName;
            Id = System.Threading.Interlocked.Increment(ref s_lastId);
            CallerId = callerId;
            // The caller name is always empty here, while TAPI fills it from the caller ID
            // information when the provider supplies one.
            CallerName = string.Empty;
            CalledId = callerId.Length == 0 ? string.Empty : lineName;
            CalledName = string.Empty;
            CallState = CallState.Unknown;
        }

        public int Id { get; private set; }
        public string CallerId { get; private set; }
        public string CallerName { get; private set; }
        public string CalledId { get; private set; }
        public string CalledName { get; private set; }
        public CallState CallState { get; private set; }

        /// <summary>
        /// For the host: the call moves to the given state, then every monitoring manager hears of it.
        /// </summary>
        public void ChangeState(CallState state)
        {
            CallState oldState = CallState;
            CallState = state;
            foreach (TapiManager manager in TapiManager.Monitoring(m_lineName))
                manager.OnCallStateChanged(new CallStateEventArgs(this, oldState));
        }

        internal void Start(CallState state)
        {
            foreach (TapiManager manager in TapiManager.Monitoring(m_lineName))
                manager.OnNewCall(this);
            ChangeState(state);
        }
    }

    public class TapiManager
    {
        private static readonly object s_syncRoot = new object();
        private static readonly List<TapiLine> s_registeredLines = new List<TapiLine>();
        private static readonly List<TapiManager> s_managers = new List<TapiManager>();
        private TapiLine[] m_lines = new TapiLine[0];

        /// <summary>
        /// The application name is ignored in this stub.
        /// </summary>
        public TapiManager(string appName)
        {
        }

        public event EventHandler<NewCallEventArgs> NewCall;
        public event EventHandler<CallStateEventArgs> CallStateChanged;
        public event EventHandler<CallInfoChangeEventArgs> CallInfoChanged;

        public TapiLine[] Lines
        {
            get { return m_lines; }
        }

        public bool Initialize()
        {
            lock (s_syncRoot)
            {
                m_lines = s_registeredLines.ConvertAll(l => new TapiLine(l.Name, l.Capabilities.ProviderInfo)).ToArray();
                s_managers.Add(this);
            }
            // This stub always succeeds, unlike the library, whose Initialize returns false when
            // TAPI cannot be started.
            return true;
        }

        public void Shutdown()
        {
            lock (s_syncRoot)
                s_managers.Remove(this);
            foreach (TapiLine line in m_lines)
                line.Close();
        }

        /// <summary>
        /// For the host: puts a line into the telephone system.
        /// </summary>
        public static void RegisterLine(string name, string providerInfo)
        {
            lock (s_syncRoot)
                s_registeredLines.Add(new TapiLine(name, providerInfo));
        }

        /// <summary>
        /// For the host: a call from the number rings the line.
        /// </summary>
        public static TapiCall Ring(string lineName, string callerId)
        {
            TapiCall call = new TapiCall(lineName, callerId);
            call.Start(CallState.Offering);
            return call;
        }

        /// <summary>
        /// For the host: the line goes off-hook and gets a dial tone.
        /// </summary>
        public static TapiCall OffHook(string lineName)
        {
            TapiCall call = new TapiCall(lineName, string.Empty);
            call.Start(CallState.Dialtone);
            return call;
        }

        internal static List<TapiManager> Monitoring(string lineName)
        {
            lock (s_syncRoot)
                return s_managers.FindAll(m => Array.Exists(m.m_lines, l => l.Name == lineName && l.IsMonitored));
        }

        internal void OnNewCall(TapiCall call)
        {
            EventHandler<NewCallEventArgs> newCall = NewCall;
            if (newCall != null)
                newCall(this, new NewCallEventArgs(call));
            EventHandler<CallInfoChangeEventArgs> callInfoChanged = CallInfoChanged;
            if (callInfoChanged != null && call.CallerId.Length != 0)
                callInfoChanged(this, new CallInfoChangeEventArgs(call, CallInfoChangeTypes.CallerId));
        }

        internal void OnCallStateChanged(CallStateEventArgs args)
        {
            EventHandler<CallStateEventArgs> callStateChanged = CallStateChanged;
            if (callStateChanged != null)
                callStateChanged(this, args);
        }
    }
}
