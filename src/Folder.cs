/*
 * Keeps an in-memory cache of the contacts in one Outlook contact folder and answers phone-number
 * lookups against that cache or directly against Outlook. A Folder is built from a MAPIFolder and
 * keeps its Items collection. ReloadContacts walks those items on the calling thread, builds a
 * fresh dictionary keyed by EntryID, and swaps it in under m_contactsSyncRoot only if the pass
 * succeeded. ItemAdded, ItemChanged and RemoveContact edit the same dictionary under the same
 * lock, and Find scans it, so lookups see the last good reload plus those edits. Finalize stops
 * monitoring, turns loading off and releases the Items object, after which ReloadContacts returns
 * at once unless LoadingEnabled is set true again.
 */
namespace DALTEDOR.Plugin
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading;
    using System.Runtime.InteropServices;
    using log4net;
    using Microsoft.Office.Interop.Outlook;
    using JulMar.Atapi;
    using System.Reflection;

    /// <summary>
    /// Encapsulates Outlook folder that holds contacts.
    /// </summary>
    public partial class Folder
    {
        /// <summary>
        /// Class logger implementation.
        /// </summary>
        private static ILog s_logger;

		/// <summary>
		/// Number of loaded contacts before this thread will take a rest so outlook can do other processing
		/// </summary>
		private const int c_ContactsCountLoadBeforeSleep = 20;

        /// <summary>
        /// Volatile so that reads of this flag from other threads see the latest write without
        /// taking the lock.
        /// </summary>
        private volatile bool m_monitoringStarted = false;
        /// <summary>
        /// The folder's Outlook Items collection, used both for enumeration and for Find; it is
        /// null when the MAPIFolder constructor failed or after Finalize released it.
        /// </summary>
        private Items m_items = null;
        private readonly string m_entryId = string.Empty;
        private readonly string m_storeId = string.Empty;
        private readonly string m_folderPath = string.Empty;

        /// <summary>
        /// Store ID followed by entry ID, as built by CreateKey; it is empty for a folder made with
        /// the parameterless constructor.
        /// </summary>
        private readonly string m_key = string.Empty;
        private readonly string m_name = string.Empty;
        /// <summary>
        /// Cached contacts keyed by Outlook EntryID. ReloadContacts replaces the whole dictionary
        /// instead of editing it, so readers holding the lock never see a half-built set.
        /// </summary>
        private Dictionary<string, Contact> m_contacts = new Dictionary<string, Contact>();
        /// <summary>
        /// Starts true, so a new folder reports that its contacts still need loading.
        /// ReloadContacts sets it to the opposite of its success, so a failed or cancelled pass
        /// leaves it true.
        /// </summary>
        private volatile bool m_contactsReloadNeeded = true;
        /// <summary>
        /// Read on every pass of the ReloadContacts loop, so clearing it from another thread stops
        /// a running reload after its current item.
        /// </summary>
        private volatile bool m_loadingEnabled = true;

        /// <summary>
        /// Guards every read and replacement of m_contacts, including the swap at the end of
        /// ReloadContacts and the edits made by the item handlers.
        /// </summary>
        private object m_contactsSyncRoot = new object();

        /// <summary>
        /// Constructor
        /// </summary>
        public Folder()
        {
            // Set the logger for this class.
            s_logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			if (s_logger.IsDebugEnabled)
                s_logger.Debug("Constructor");

            // All identity fields stay empty, so Key is empty and m_items stays null. A
            // ReloadContacts call on such a folder fails inside its try and leaves
            // ContactsReloadNeeded true.
            m_name = string.Empty;
            m_entryId = string.Empty;
            m_storeId = string.Empty;

            m_key = string.Empty;
            m_folderPath = string.Empty;

            if (s_logger.IsDebugEnabled) {
                s_logger.DebugFormat("EntryId: {0}", m_entryId);
                s_logger.DebugFormat("StoreId: {0}", m_storeId);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="folder">MAPIFolder</param>
        public Folder(MAPIFolder folder) {
            // Set the logger for this class.
            s_logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			if (s_logger.IsDebugEnabled)
                s_logger.Debug("Constructor");

            // Each property read goes through COM and may throw. The catch logs the error and
            // leaves any field not yet reached at its empty default and m_items null, so the
            // object is still constructed.
            try
            {
                m_name = folder.Name;
                m_entryId = folder.EntryID;
                m_storeId = folder.StoreID;
                m_folderPath = folder.FolderPath;

                // For example, StoreID "S1" and EntryID "E9" give the key "S1E9".
                m_key = CreateKey(m_entryId, m_storeId);

                if (s_logger.IsDebugEnabled)
                {
                    s_logger.DebugFormat("EntryId: {0}", m_entryId);
                    s_logger.DebugFormat("StoreId: {0}", m_storeId);
                }
                // The Items collection is read last and kept for the folder's lifetime; Finalize
                // releases it.
                m_items = folder.Items;
            }
            catch (System.Exception e)
            {
                if (s_logger.IsErrorEnabled)
                    s_logger.Error(e);
            }
        }

		public void Finalize() {
            if (s_logger.IsDebugEnabled)
                s_logger.DebugFormat("Finalize: EntryId = {0}, StoreId = {1}", m_entryId, m_storeId);

            try
            {
                StopMonitoring();

                // Clearing the flag makes a concurrent ReloadContacts leave its loop after the
                // current item, and makes later calls return at once.
                m_loadingEnabled = false;

                // The Items COM object is released explicitly so Outlook drops its reference now
                // rather than when the runtime wrapper is collected. m_items is then nulled so
                // nothing reuses the released wrapper.
                if (Marshal.IsComObject(m_items))
                    Marshal.ReleaseComObject(m_items);

                m_items = null;
            }
            catch (System.Exception e)
            {
                if (s_logger.IsErrorEnabled)
                    s_logger.Error(e);
            }
        }

        /// <summary>
        /// If set to false, then loading process of reloading contacts is not possible.
        /// This has to be set when we want to remove this folder, so loading process of contacts is stopped before removing it.
        /// Otherwise there are errors when removing the folder object while still reloading contacts.
        /// </summary>
        public bool LoadingEnabled
        {
            get { return m_loadingEnabled; }
            // Setting this true again re-enables reloads, but after Finalize m_items is null, so
            // such a reload fails inside its try.
            set { m_loadingEnabled = value; }
        }

        /// <summary>
        /// Reload all contacts
        /// </summary>
	    public void ReloadContacts() {
	        if (s_logger.IsDebugEnabled)
	            s_logger.DebugFormat("ReloadContacts");
	        // Returns without touching the cache or ContactsReloadNeeded when loading is switched
	        // off for this folder or for the global ContactMonitor.
	        if (!m_loadingEnabled || !ContactMonitor.Instance.OperationsEnabled) {
		        if (s_logger.IsDebugEnabled)
			        s_logger.Debug("ReloadContacts: OperationEnabled = false or m_loadingEnabled = false. Operation will be canceled.");
		        return;
	        }
			
		    // Contacts are gathered into a separate dictionary so the current cache keeps serving
		    // Find while the reload runs.
		    Dictionary<string, Contact> newContacts = new Dictionary<string, Contact>();
		    bool successful = true;
	        try
	        {
	            int count = m_items.Count;
	            IEnumerator enumerator = m_items.GetEnumerator();
	            if (s_logger.IsDebugEnabled)
	            {
	                s_logger.DebugFormat("ReloadContacts: operationenabled = {0}", ContactMonitor.Instance.OperationsEnabled);
	            }
		        // The loop ends when the items run out, when loading is disabled, or when an
		        // unexpected exception clears successful. Each item costs at least 30 ms from the
		        // sleep, so 200 contacts take at least 6 seconds.
		        while ((m_loadingEnabled)&&(successful)&&(enumerator.MoveNext())) {
			        ContactItem contactItem = null;
					// give other tasks chance to update
					Thread.Sleep(30);
				try {
			        try {
				        contactItem = enumerator.Current as ContactItem;
				        if (contactItem != null) {
                            Contact contact = new Contact(contactItem.EntryID, m_storeId);
					        Contact.UpdateContact(contact, contactItem);
					        if (s_logger.IsDebugEnabled)
						        s_logger.DebugFormat("ReloadContacts: contact.FullName = {0}", contact.FullName);
					        // Indexing by EntryID instead of calling Add means a repeated EntryID
					        // overwrites the earlier entry instead of throwing.
					        newContacts[contact.EntryId] = contact;
				        }
				        else {
					        if (s_logger.IsErrorEnabled)
						        s_logger.Error("ReloadContacts: When loading contacts there was found item which has different type!!!");
				        }
			        }
			        catch (COMException ce) {
				        if (s_logger.IsErrorEnabled)
					        s_logger.Error(ce);
				        // A COM error on one item is logged with its MAPI code and that item is
				        // skipped. successful stays true, so the pass still counts as good.
				        MAPIErrorCode mapiError = new MAPIErrorCode(ce);
				        if (s_logger.IsErrorEnabled)
					        s_logger.ErrorFormat("ReloadContacts: Error when loading one contact from enumeration. Error is {0}", mapiError);
			        }
			        catch (System.Exception e) {
				        if (s_logger.IsErrorEnabled)
					        s_logger.Error(e);
						// Any other exception marks the pass as failed. This ends the loop and
						// discards everything gathered so far.
						successful = false;
			        }
				}
				finally {
					// Each ContactItem is released after use so Outlook does not hold one COM
					// reference per enumerated contact until garbage collection.
					if ((contactItem != null) && (Marshal.IsComObject(contactItem))) {
				        Marshal.ReleaseComObject(contactItem);
			        }
				}
					// Checked after every item so a shutdown or a folder removal stops the walk
					// without waiting for the whole folder.
					if ((!ContactMonitor.Instance.OperationsEnabled)||(!m_loadingEnabled)) {
						if (s_logger.IsDebugEnabled)
							s_logger.DebugFormat("ReloadContacts: Operation was stopped.");
						break;
					}
			    }
	        }
	        catch (COMException ce) {
                // A COM failure outside the per-item handling, such as while reading the count or
                // getting the enumerator, fails the whole pass.
                if (s_logger.IsErrorEnabled)
                    s_logger.Error(ce);
                MAPIErrorCode mapiError = new MAPIErrorCode(ce);
				if (s_logger.IsErrorEnabled)
                    s_logger.ErrorFormat("ReloadContacts: Error when enumerate contacts. Error is {0}", mapiError);
				successful = false;
            }
	        catch (System.Exception e)
	        {
		        if (s_logger.IsErrorEnabled)
			        s_logger.Error(e);
				successful = false;
	        }
			// If ContactMonitor operations are disabled by this point, the pass counts as failed
			// even when every item loaded, and the live cache is left as it was.
			if (!ContactMonitor.Instance.OperationsEnabled) {
				successful = false;
			}
			if (!successful) {
				newContacts.Clear();
			}
		    // Failure leaves ContactsReloadNeeded true, so the folder is still reported as needing
		    // a load; success clears it.
		    m_contactsReloadNeeded = !successful;
	        if (successful)
	        {
		        lock (m_contactsSyncRoot)
		        {
			        // This reference swap under the lock is the only change ReloadContacts makes
			        // to the live cache. Find and the item handlers then work on the new
			        // dictionary.
			        m_contacts = newContacts;
		        }
	        }

	        if (s_logger.IsDebugEnabled)
	            s_logger.DebugFormat("ReloadContacts: successful = {0}", successful);
	    }

        /// <summary>
        /// Searches only the in-memory cache, not Outlook, by asking each cached Contact whether it
        /// holds the number. Returns true with the first match met during enumeration, or false
        /// with contact null when nothing matches or the cache is empty.
        /// </summary>
        public bool Find(string number, out Contact contact) {
            if (s_logger.IsDebugEnabled)
                s_logger.DebugFormat("Find");

            if (s_logger.IsDebugEnabled)
                s_logger.DebugFormat("Find: start time = {0}", DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffffK"));

			contact = null;
		    bool found = false;
            // The lock is held for the whole scan so ItemAdded, ItemChanged or RemoveContact
            // cannot modify the dictionary mid-enumeration, which would make the enumerator throw.
            lock (m_contactsSyncRoot) {
                foreach (Contact item in m_contacts.Values) {
                    if (item.ContainsPhoneNumber(number))
                    {
                        contact = item;
						found = true;
                        break;
                    }
                }
            }
            if (s_logger.IsDebugEnabled)
                s_logger.DebugFormat("Find: end time = {0}", DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffffK"));

			return found;
        }

        /// <summary>
        /// Looks the number up directly in Outlook instead of the cache, through Items.Find over
        /// the phone and fax fields, and wraps the first hit in a new Contact. Returns false when
        /// the number is null or empty, when nothing matches, or on any error, which is logged.
        /// </summary>
        public bool FindContactByNumber(string number, out Contact contact) {
            contact = null;
            ContactItem contactItem = null;
            bool result = false;

            if (s_logger.IsDebugEnabled)
                s_logger.Debug("FindContactByNumber");

            try
            {
                if (string.IsNullOrEmpty(number))
                {
                    if (s_logger.IsDebugEnabled)
                        s_logger.Debug("FindContactByNumber: number is null or empty.");
                    return false;
                }

                // Single quotes are doubled so the number stays inside the quoted filter values;
                // for example, 12'34 becomes '12''34'.
                number = number.Replace("'", "''");

                contactItem = null;
                try
                {
                    // The filter ORs exact equality tests, so a number stored in Outlook with
                    // different spacing or prefix does not match.
                    string filter = "";
                    filter += string.Format("[MobileTelephoneNumber] = '{0}'", number); filter += " or ";
                    filter += string.Format("[AssistantTelephoneNumber] = '{0}'", number); filter += " or ";
                    filter += string.Format("[Business2TelephoneNumber] = '{0}'", number); filter += " or ";
                    filter += string.Format("[BusinessFaxNumber] = '{0}'", number); filter += " or ";
                    filter += string.Format("[BusinessTelephoneNumber] = '{0}'", number); filter += " or ";
                    filter += string.Format("[CallbackTelephoneNumber] = '{0}'", number); filter += " or ";
                    filter += string.Format("[CarTelephoneNumber] = '{0}'", number); filter += " or ";
                    filter += string.Format("[CompanyMainTelephoneNumber] = '{0}'", number); filter += " or ";
                    filter += string.Format("[Home2TelephoneNumber] = '{0}'", number); filter += " or ";
                    filter += string.Format("[HomeFaxNumber] = '{0}'", number); filter += " or ";
                    filter += string.Format("[HomeTelephoneNumber] = '{0}'", number); filter += " or ";
                    filter += string.Format("[ISDNNumber] = '{0}'", number); filter += " or ";
                    filter += string.Format("[MobileTelephoneNumber] = '{0}'", number); filter += " or ";
                    filter += string.Format("[OtherFaxNumber] = '{0}'", number); filter += " or ";
                    filter += string.Format("[OtherTelephoneNumber] = '{0}'", number); filter += " or ";
                    filter += string.Format("[PrimaryTelephoneNumber] = '{0}'", number); filter += " or ";
                    filter += string.Format("[RadioTelephoneNumber] = '{0}'", number); filter += " or ";
                    filter += string.Format("[TelexNumber] = '{0}'", number); filter += " or ";
                    filter += string.Format("[TTYTDDTelephoneNumber] = '{0}'", number);
                    if (s_logger.IsDebugEnabled)
                        s_logger.DebugFormat("FindContactByNumber: before calling m_items.Find, time = {0}",
                                             DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffffK"));
                    // Items.Find returns the first matching item or null. The cast throws if the
                    // match is not a ContactItem; the inner catch logs this and result stays
                    // false.
                    contactItem = (ContactItem) m_items.Find(filter);
                    if (s_logger.IsDebugEnabled)
                        s_logger.DebugFormat("FindContactByNumber: after calling m_items.Find, time = {0}",
                                             DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffffK"));

                    if (contactItem != null)
                    {
                        if (s_logger.IsDebugEnabled)
                            s_logger.Debug("Item found.");
                        contact = new Contact(contactItem.EntryID, m_storeId);
                        Contact.UpdateContact(contact, contactItem);
                        result = true;
                    }
                }
                catch (System.Exception e)
                {
                    if (s_logger.IsErrorEnabled)
                        s_logger.Error("", e);
                }
                finally
                {
                    // The found item is released here whether or not wrapping it into a Contact
                    // succeeded.
                    if (contactItem != null)
                        Marshal.ReleaseComObject(contactItem);
                    contactItem = null;
                }
            }
            catch (System.Exception e)
            {
                if (s_logger.IsErrorEnabled)
                    s_logger.Error(e);
            }
            return result;
        }

        /// <summary>
        /// Returns name of the contact folder
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Returns EntryID of the outlook folder
        /// </summary>
        public string EntryId
        {
            get { return m_entryId; }
        }

        /// <summary>
        /// Returns StoreID of the outlook folder
        /// </summary>
        public string StoreId
        {
            get { return m_storeId; }
        }

        public string Key
        {
            get { return m_key; }
        }

        /// <summary>
        /// Lets callers decide whether to call ReloadContacts again; it stays true until a pass
        /// succeeds.
        /// </summary>
        public bool ContactsReloadNeeded
        {
            get { return m_contactsReloadNeeded; }
        }

        /// <summary>
        /// Returns folder path of this folder.
        /// </summary>
        public string FolderPath
        {
            get { return m_folderPath; }
        }

        public override string ToString()
        {
            try
            {
                if (s_logger.IsDebugEnabled)
                    s_logger.DebugFormat("ToString: name = {0}", Name);
            }
            catch (System.Exception e)
            {
                if (s_logger.IsErrorEnabled)
                    s_logger.Error(e);
            }

            return string.Empty;
        }

        /// <summary>
        /// No separator is placed between the two IDs.
        /// </summary>
        public static string CreateKey(string entryId, string storeId)
        {
            return string.Format("{0}{1}", storeId, entryId);
        }

        /// <summary>
        /// Adds or replaces the cached Contact for a new Outlook item. A non-contact item makes the
        /// EntryID read throw on the null cast result; the error is logged and the cache is left
        /// unchanged.
        /// </summary>
        private void ItemAdded(object item)
        {
            if (s_logger.IsDebugEnabled)
                s_logger.Debug("ItemAdded");

            try
            {
                ContactItem contactItem = item as ContactItem;

                // The Contact is built and filled before taking the lock, so these COM reads do
                // not hold up Find.
                Contact contact = new Contact(contactItem.EntryID, m_storeId);
                Contact.UpdateContact(contact, contactItem);

                lock (m_contactsSyncRoot)
                {
                    m_contacts[contact.EntryId] = contact;
                }
            }
            catch (System.Exception e)
            {
                if (s_logger.IsErrorEnabled)
                    s_logger.Error(e);
            }
        }

        /// <summary>
        /// Refreshes only contacts that are already cached. A change to an EntryID that is not in
        /// the dictionary is ignored until the next reload.
        /// </summary>
        private void ItemChanged(object item)
        {
            if (s_logger.IsDebugEnabled)
                s_logger.Debug("ItemChanged");

            try
            {
                // Unlike ItemAdded, the COM reads here run inside the lock, so Find waits for
                // them.
                lock (m_contactsSyncRoot)
                {
                    ContactItem ci = item as ContactItem;
                    if (m_contacts.ContainsKey(ci.EntryID))
                    {
                        Contact.UpdateContact(m_contacts[ci.EntryID], ci);
                    }
                }
            }
            catch (System.Exception e)
            {
                if (s_logger.IsErrorEnabled)
                    s_logger.Error(e);
            }
        }

        /// <summary>
        /// Only logs. Removed items stay cached until RemoveContact is called or the next
        /// successful reload replaces the dictionary.
        /// </summary>
        private void ItemRemoved()
        {
            if (s_logger.IsDebugEnabled)
                s_logger.Debug("ItemRemoved");
        }

        /// <summary>
        /// Drops the cached entry with the same EntryID; Dictionary.Remove ignores an EntryID that
        /// is not present.
        /// </summary>
        public void RemoveContact(Contact contact) {
            if (s_logger.IsDebugEnabled)
                s_logger.DebugFormat("RemoveContact: contact.FullName = {0}", contact.FullName);
        
            bool successful = false;
	        lock (m_contactsSyncRoot)
	        {
		        m_contacts.Remove(contact.EntryId);
	        }

	        if (s_logger.IsDebugEnabled)
		        s_logger.DebugFormat("RemoveContact: contact.FullName = {0}, successfull = {1}", contact.FullName, successful);
        }
    }
}
