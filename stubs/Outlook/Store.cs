// Stand-in for Outlook's mail store, which can't run here: its folders and items live in this
// process, and what Outlook reports by COM error codes is thrown as COMException with those codes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    internal static class Store
    {
        internal const uint MAPI_E_NOT_FOUND = 0x8004010F;
        internal static readonly object SyncRoot = new object();
        internal static readonly string Id = Guid.NewGuid().ToString("N").ToUpperInvariant();
        internal static readonly MAPIFolder Root = new MAPIFolder("Personal Folders", OlItemType.olMailItem, null);
        private static readonly Dictionary<OlDefaultFolders, MAPIFolder> s_defaultFolders = new Dictionary<OlDefaultFolders, MAPIFolder>();
        private static int s_lastId;

        static Store()
        {
            AddDefaultFolder(OlDefaultFolders.olFolderSentMail, "Sent Items", OlItemType.olMailItem);
            AddDefaultFolder(OlDefaultFolders.olFolderDeletedItems, "Deleted Items", OlItemType.olMailItem);
            AddDefaultFolder(OlDefaultFolders.olFolderContacts, "Contacts", OlItemType.olContactItem);
            AddDefaultFolder(OlDefaultFolders.olFolderJournal, "Journal", OlItemType.olJournalItem);
            AddDefaultFolder(OlDefaultFolders.olFolderSyncIssues, "Sync Issues", OlItemType.olMailItem);
            AddDefaultFolder(OlDefaultFolders.olFolderServerFailures, "Server Failures", OlItemType.olMailItem);
            AddDefaultFolder(OlDefaultFolders.olFolderLocalFailures, "Local Failures", OlItemType.olMailItem);
        }

        private static void AddDefaultFolder(OlDefaultFolders type, string name, OlItemType itemType)
        {
            s_defaultFolders[type] = Root.AddFolder(name, itemType);
        }

        internal static string NewEntryId()
        {
            return string.Format("{0:X8}{1}", System.Threading.Interlocked.Increment(ref s_lastId), Id);
        }

        internal static COMException NotFound(string what)
        {
            return new COMException(what + " could not be found.", unchecked((int)MAPI_E_NOT_FOUND));
        }

        internal static MAPIFolder GetDefaultFolder(OlDefaultFolders type)
        {
            MAPIFolder folder;
            if (!s_defaultFolders.TryGetValue(type, out folder))
                throw NotFound(type.ToString());
            return folder;
        }

        internal static object GetItem(string entryId)
        {
            object item = Root.FindItem(entryId);
            if (item == null)
                throw NotFound("The item " + entryId);
            return item;
        }
    }

    public class MAPIFolder
    {
        private readonly MAPIFolder m_parent;
        private readonly List<MAPIFolder> m_folders = new List<MAPIFolder>();
        private readonly Items m_items;

        internal MAPIFolder(string name, OlItemType defaultItemType, MAPIFolder parent)
        {
            Name = name;
            DefaultItemType = defaultItemType;
            m_parent = parent;
            EntryID = Store.NewEntryId();
            m_items = new Items(this);
        }

        public string EntryID { get; private set; }
        public string Name { get; private set; }
        public OlItemType DefaultItemType { get; private set; }

        public string StoreID
        {
            get { return Store.Id; }
        }

        public string FolderPath
        {
            get { return m_parent == null ? "\\\\" + Name : m_parent.FolderPath + "\\" + Name; }
        }

        /// <summary>
        /// A new walk over the subfolders as they are now.
        /// </summary>
        public Folders Folders
        {
            get { return new Folders(this); }
        }

        public Items Items
        {
            get { return m_items; }
        }

        internal MAPIFolder AddFolder(string name, OlItemType defaultItemType)
        {
            MAPIFolder folder = new MAPIFolder(name, defaultItemType, this);
            lock (Store.SyncRoot)
                m_folders.Add(folder);
            return folder;
        }

        internal List<MAPIFolder> Subfolders()
        {
            lock (Store.SyncRoot)
                return new List<MAPIFolder>(m_folders);
        }

        internal object FindItem(string entryId)
        {
            object item = m_items.Get(entryId);
            foreach (MAPIFolder folder in Subfolders())
                item = item ?? folder.FindItem(entryId);
            return item;
        }
    }

    public class Folders
    {
        private readonly MAPIFolder m_parent;
        private readonly List<MAPIFolder> m_folders;
        private int m_next;

        internal Folders(MAPIFolder parent)
        {
            m_parent = parent;
            m_folders = parent == null ? new List<MAPIFolder> { Store.Root } : parent.Subfolders();
        }

        public int Count
        {
            get { return m_folders.Count; }
        }

        public MAPIFolder GetFirst()
        {
            m_next = 0;
            return GetNext();
        }

        public MAPIFolder GetNext()
        {
            return m_next < m_folders.Count ? m_folders[m_next++] : null;
        }

        /// <summary>
        /// Makes a folder holding contacts for olFolderContacts, mail otherwise.
        /// </summary>
        public MAPIFolder Add(string Name, OlDefaultFolders Type)
        {
            // Any type other than olFolderContacts gives a mail folder in this stub, whereas
            // Outlook makes a folder of the requested type, such as journal.
            MAPIFolder folder = m_parent.AddFolder(Name, Type == OlDefaultFolders.olFolderContacts ? OlItemType.olContactItem : OlItemType.olMailItem);
            m_folders.Add(folder);
            return folder;
        }
    }

    public delegate void ItemsEvents_ItemAddEventHandler(object Item);
    public delegate void ItemsEvents_ItemChangeEventHandler(object Item);
    public delegate void ItemsEvents_ItemRemoveEventHandler();

    public class Items : IEnumerable
    {
        private static readonly Regex s_term = new Regex(@"\[(\w+)\] = '((?:[^']|'')*)'");
        private readonly MAPIFolder m_folder;
        private readonly List<StoreItem> m_items = new List<StoreItem>();

        internal Items(MAPIFolder folder)
        {
            m_folder = folder;
        }

        public event ItemsEvents_ItemAddEventHandler ItemAdd;
        public event ItemsEvents_ItemChangeEventHandler ItemChange;
        public event ItemsEvents_ItemRemoveEventHandler ItemRemove;

        public int Count
        {
            get { lock (Store.SyncRoot) return m_items.Count; }
        }

        /// <summary>
        /// Walks the items as they were when the walk began, so saving items meanwhile is safe.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            lock (Store.SyncRoot)
                return m_items.ToArray().GetEnumerator();
        }

        /// <summary>
        /// The first item for which any "[Field] = 'value'" term of the filter holds, or null.
        /// </summary>
        public object Find(string Filter)
        {
            foreach (StoreItem item in this)
            {
                // Terms are tried one by one and any single match returns the item. So "AND" acts
                // like "OR" here, unlike Outlook's Find, where every joined condition must hold.
                foreach (Match term in s_term.Matches(Filter))
                {
                    System.Reflection.PropertyInfo field = item.GetType().GetProperty(term.Groups[1].Value);
                    if (field != null && string.Equals(field.GetValue(item, null) as string, term.Groups[2].Value.Replace("''", "'"), StringComparison.OrdinalIgnoreCase))
                        return item;
                }
            }
            return null;
        }

        /// <summary>
        /// A new, unsaved contact of this folder.
        /// </summary>
        public object Add()
        {
            // This stub always makes a contact, whereas Outlook's Items.Add makes an item of the
            // folder's default item type.
            return new ContactItem(m_folder);
        }

        internal StoreItem Get(string entryId)
        {
            lock (Store.SyncRoot)
                return m_items.Find(i => i.EntryID == entryId);
        }

        internal void Save(StoreItem item)
        {
            bool added;
            lock (Store.SyncRoot)
            {
                added = !m_items.Contains(item);
                if (added)
                    m_items.Add(item);
            }
            ItemsEvents_ItemAddEventHandler itemAdd = ItemAdd;
            ItemsEvents_ItemChangeEventHandler itemChange = ItemChange;
            if (added && itemAdd != null)
                itemAdd(item);
            else if (!added && itemChange != null)
                itemChange(item);
        }

        internal void Remove(StoreItem item)
        {
            bool removed;
            lock (Store.SyncRoot)
                removed = m_items.Remove(item);
            ItemsEvents_ItemRemoveEventHandler itemRemove = ItemRemove;
            if (removed && itemRemove != null)
                itemRemove();
        }
    }
}
