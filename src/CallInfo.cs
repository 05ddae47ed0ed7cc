/*
 * Holds the state gathered for one telephony call: the call object, the latest state-change
 * arguments, the matched Contact, and flags for missed, connected, incoming, offered and
 * journal-entry-created. The flags are volatile, so a value written by the event thread is seen by
 * readers on other threads.
 */
using JulMar.Atapi;
using log4net;

namespace DALTEDOR.Plugin
{
    public class CallInfo
    {
        public CallInfo(TapiCall call)
        {
            m_call = call;
        }

        TapiCall m_call;
        public TapiCall Call
        {
            get { return m_call; }
        }

        /// <summary>
        /// This starts true, so a call counts as missed unless some caller sets it to false;
        /// nothing in this class changes it.
        /// </summary>
        private volatile bool m_missed = true;
        public bool Missed
        {
            get { return m_missed; }
            set { m_missed = value; }
        }

        private volatile bool m_wasConnected = false;
        public bool WasConnected
        {
            get { return m_wasConnected; }
            set { m_wasConnected = value; }
        }

        private volatile bool m_incoming = false;
        public bool Incoming
        {
            get { return m_incoming; }
            set { m_incoming = value; }
        }

        private Contact m_contact;
        public Contact Contact
        {
            get { return m_contact; }
            set { m_contact = value; }
        }

        public volatile bool m_wasOffered = false;
        public bool WasOffered
        {
            get { return m_wasOffered; }
            set { m_wasOffered = value; }
        }

        /// <summary>
        /// TapiMonitor overwrites this on every state change, so it always holds the latest state
        /// change rather than the first one.
        /// </summary>
        private CallStateEventArgs m_args;
        public CallStateEventArgs Args
        {
            get { return m_args; }
            set { m_args = value; }
        }

        private volatile bool m_journalEntryCreated = false;
        public bool JournalEntryCreated
        {
            get { return m_journalEntryCreated; }
            set { m_journalEntryCreated = value; }
        }
    }
}
