// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), which can't run here:
// one in-process mail store, shared by every Application in the process as Outlook is shared by
// every add-in of one user.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem,
        olContactItem,
        olJournalItem,
    }

    public enum OlDefaultFolders
    {
        olFolderDeletedItems,
        olFolderSentMail,
        olFolderContacts,
        olFolderJournal,
        olFolderSyncIssues,
        olFolderServerFailures,
        olFolderLocalFailures,
    }

    public delegate void ApplicationEvents_11_OptionsPagesAddEventHandler(PropertyPages Pages);

    public class Application
    {
        public event ApplicationEvents_11_OptionsPagesAddEventHandler OptionsPagesAdd;

        public NameSpace GetNamespace(string Type)
        {
            return new NameSpace();
        }

        public object CreateItem(OlItemType ItemType)
        {
            if (ItemType == OlItemType.olContactItem)
                return new ContactItem(null);
            if (ItemType == OlItemType.olJournalItem)
                return new JournalItem();
            throw new COMException("The item type is not supported.", unchecked((int)Store.MAPI_E_NOT_FOUND));
        }

        internal void OnOptionsPagesAdd(PropertyPages pages)
        {
            ApplicationEvents_11_OptionsPagesAddEventHandler optionsPagesAdd = OptionsPagesAdd;
            if (optionsPagesAdd != null)
                optionsPagesAdd(pages);
        }
    }

    public class ApplicationClass : Application
    {
    }

    public class NameSpace
    {
        /// <summary>
        /// The mailbox root, which holds the default folders.
        /// </summary>
        public Folders Folders
        {
            get { return new Folders(null); }
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return Store.GetDefaultFolder(FolderType);
        }

        public object GetItemFromID(string EntryIDItem, object EntryIDStore)
        {
            return Store.GetItem(EntryIDItem);
        }
    }
}
