using System;
using System.IO;
using System.Reflection;
using System.Threading;
using DALTEDOR.Plugin;
using DALTEDOR.Plugin.Properties;
using Extensibility;
using JulMar.Atapi;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace DALTEDOR.Plugin.Tests
{
    [CollectionDefinition("AddIn")]
    public class AddInCollection : ICollectionFixture<AddInFixture>
    {
    }

    /// <summary>
    /// Starts the add-in once, as Outlook does, on a store with contacts in Contacts, in a nested
    /// contact folder and in a contact folder under Deleted Items, with one Omega line and one other.
    /// </summary>
    public class AddInFixture : IDisposable
    {
        public const string OmegaLine = "Line 101";
        public const string OtherLine = "Line 200";
        public readonly Application Application = new Application();
        public readonly NameSpace NameSpace;
        private readonly Connect m_connect;
        private readonly StringWriter m_output = new StringWriter();
        private readonly string m_configHome = Path.Combine(Path.GetTempPath(), "plugin-tests-" + Guid.NewGuid().ToString("N"));

        public AddInFixture()
        {
            // A per-user folder of this run's own, so the add-in starts here for the first time.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_configHome);
            Settings.Default.Reset();
            Console.SetOut(TextWriter.Synchronized(m_output));
            NameSpace = Application.GetNamespace("MAPI");
            MAPIFolder contacts = NameSpace.GetDefaultFolder(OlDefaultFolders.olFolderContacts);
            AddContact(contacts, "Alice Novak", "+420 601 111 222");
            AddContact(contacts.Folders.Add("Suppliers", OlDefaultFolders.olFolderContacts), "Bob Dvorak", "602333444");
            MAPIFolder deleted = NameSpace.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);
            AddContact(deleted.Folders.Add("Old", OlDefaultFolders.olFolderContacts), "Carl Old", "603555666");
            TapiManager.RegisterLine(OmegaLine, "BRILEVIO OMEGA");
            TapiManager.RegisterLine(OtherLine, "BRILEVIO NETSTAR");

            m_connect = new Connect();
            Array custom = new object[0];
            m_connect.OnConnection(Application, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            m_connect.OnStartupComplete(ref custom);

            // The contacts are loaded and monitored once the contact monitor's main thread ends.
            Thread mainThread = (Thread)typeof(ContactMonitor).GetField("m_mainThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ContactMonitor.Instance);
            Assert.True(mainThread.Join(30000));
        }

        public ContactItem AddContact(MAPIFolder folder, string fullName, string number)
        {
            ContactItem contact = (ContactItem)folder.Items.Add();
            contact.FullName = fullName;
            contact.BusinessTelephoneNumber = number;
            contact.Save();
            return contact;
        }

        public int OutputLength
        {
            get { return m_output.GetStringBuilder().Length; }
        }

        /// <summary>
        /// Waits for the text in what was printed from the given position on.
        /// </summary>
        public bool WaitForOutput(int from, string text, int milliseconds = 10000)
        {
            return WaitUntil(() => m_output.ToString().IndexOf(text, from, StringComparison.Ordinal) >= 0, milliseconds);
        }

        public static bool WaitUntil(Func<bool> condition, int milliseconds = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        public void Dispose()
        {
            Array custom = new object[0];
            m_connect.OnBeginShutdown(ref custom);
            m_connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            Directory.Delete(m_configHome, true);
        }
    }
}
