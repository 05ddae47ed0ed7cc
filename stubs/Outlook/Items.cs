// Stand-in for Outlook's contact and journal items, which can't run here. The contact card
// window is not rebuilt: Display prints the card to standard output.
using System;
using System.Reflection;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// An item of the store: it gets its EntryID and its folder when first saved.
    /// </summary>
    public abstract class StoreItem
    {
        private MAPIFolder m_folder;

        internal StoreItem(MAPIFolder folder)
        {
            m_folder = folder;
        }

        public string EntryID { get; private set; }

        public object Parent
        {
            get { return m_folder; }
        }

        public void Save()
        {
            if (EntryID == null)
            {
                EntryID = Store.NewEntryId();
                m_folder = m_folder ?? Store.GetDefaultFolder(DefaultFolder);
            }
            m_folder.Items.Save(this);
        }

        internal abstract OlDefaultFolders DefaultFolder { get; }
    }

    public class ContactItem : StoreItem
    {
        internal ContactItem(MAPIFolder folder) : base(folder)
        {
        }

        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string Title { get; set; }
        public string AssistantTelephoneNumber { get; set; }
        public string Business2TelephoneNumber { get; set; }
        public string BusinessFaxNumber { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string CallbackTelephoneNumber { get; set; }
        public string CarTelephoneNumber { get; set; }
        public string CompanyMainTelephoneNumber { get; set; }
        public string Home2TelephoneNumber { get; set; }
        public string HomeFaxNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string ISDNNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string OtherFaxNumber { get; set; }
        public string OtherTelephoneNumber { get; set; }
        public string PrimaryTelephoneNumber { get; set; }
        public string RadioTelephoneNumber { get; set; }
        public string TelexNumber { get; set; }
        public string TTYTDDTelephoneNumber { get; set; }

        internal override OlDefaultFolders DefaultFolder
        {
            get { return OlDefaultFolders.olFolderContacts; }
        }

        /// <summary>
        /// Prints the card: the name, then each number that is set.
        /// </summary>
        public void Display(object Modal)
        {
            // Modal is ignored here, while Outlook's Display opens the contact window, modal when
            // Modal is true.
            Console.WriteLine("Contact card: {0}", FullName);
            foreach (PropertyInfo field in GetType().GetProperties())
            {
                string value = field.GetValue(this, null) as string;
                if (field.Name.EndsWith("Number") && !string.IsNullOrEmpty(value))
                    Console.WriteLine("  {0}: {1}", field.Name, value);
            }
        }

        public void Delete()
        {
            ((MAPIFolder)Parent).Items.Remove(this);
        }
    }

    public class JournalItem : StoreItem
    {
        internal JournalItem() : base(null)
        {
        }

        public string Subject { get; set; }
        public string Type { get; set; }
        public string Body { get; set; }

        internal override OlDefaultFolders DefaultFolder
        {
            get { return OlDefaultFolders.olFolderJournal; }
        }
    }
}
