using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using DALTEDOR.Plugin.Omega;
using DALTEDOR.Plugin.Properties;
using JulMar.Atapi;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace DALTEDOR.Plugin.Tests
{
    [Collection("AddIn")]
    public class CallTests
    {
        private readonly AddInFixture m_addIn;

        public CallTests(AddInFixture addIn)
        {
            m_addIn = addIn;
        }

        private static bool IsCached(string number)
        {
            Dictionary<Contact, Folder> found;
            return ContactMonitor.Instance.FindContactsByNumber(number, out found);
        }

        [Fact]
        public void StartCachesContactFoldersOutsideDeletedItemsAndMonitorsOmegaLines()
        {
            Assert.True(IsCached("+420601111222"));
            Assert.True(IsCached("602333444"));
            Assert.False(IsCached("603555666"));

            int from = m_addIn.OutputLength;
            TapiManager.Ring(AddInFixture.OtherLine, "602333444");
            Assert.False(m_addIn.WaitForOutput(from, "Contact card", 1000));
        }

        [Fact]
        public void KnownCallerOpensContactCardUnlessListeningIsOff()
        {
            int from = m_addIn.OutputLength;
            TapiManager.Ring(AddInFixture.OmegaLine, "+420601 111222");
            Assert.True(m_addIn.WaitForOutput(from, "Contact card: Alice Novak"));

            Settings.Default.Listen = false;
            try
            {
                from = m_addIn.OutputLength;
                TapiManager.Ring(AddInFixture.OmegaLine, "602333444");
                Assert.False(m_addIn.WaitForOutput(from, "Contact card", 1000));
            }
            finally
            {
                Settings.Default.Listen = true;
            }
        }

        [Fact]
        public void ContactSavedChangedOrDeletedAfterStartIsCurrentOnNextCall()
        {
            MAPIFolder contacts = m_addIn.NameSpace.GetDefaultFolder(OlDefaultFolders.olFolderContacts);
            ContactItem added = m_addIn.AddContact(contacts, "Dana Added", "604777888");
            int from = m_addIn.OutputLength;
            TapiManager.Ring(AddInFixture.OmegaLine, "604777888");
            Assert.True(m_addIn.WaitForOutput(from, "Contact card: Dana Added"));

            added.BusinessTelephoneNumber = "604000111";
            added.Save();
            from = m_addIn.OutputLength;
            TapiManager.Ring(AddInFixture.OmegaLine, "604000111");
            Assert.True(m_addIn.WaitForOutput(from, "Contact card: Dana Added"));

            // A contact deleted in Outlook is dropped from the cache when its card is to open.
            added.Delete();
            Settings.Default.NoUserFoundNotification = false;
            try
            {
                TapiManager.Ring(AddInFixture.OmegaLine, "604000111");
                Assert.True(AddInFixture.WaitUntil(() => !IsCached("604000111")));
            }
            finally
            {
                Settings.Default.NoUserFoundNotification = true;
            }

            // The periodic folder pass finds a new contact folder, whose contacts Outlook's own
            // search finds until the periodic contacts pass loads them, and none under Deleted Items.
            m_addIn.AddContact(contacts.Folders.Add("Periodic", OlDefaultFolders.olFolderContacts), "Eva Periodic", "604222333");
            RunPass("UpdateContactFolders");
            from = m_addIn.OutputLength;
            TapiManager.Ring(AddInFixture.OmegaLine, "604222333");
            Assert.True(m_addIn.WaitForOutput(from, "Contact card: Eva Periodic"));
            RunPass("ReloadContacts");
            Assert.True(IsCached("604222333"));
            Assert.False(IsCached("603555666"));
        }

        private static void RunPass(string name)
        {
            typeof(ContactMonitor).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null).Invoke(ContactMonitor.Instance, null);
        }

        [Fact]
        public void DialtoneShowsPickUpFormAndLeavingItHidesItEveryTime()
        {
            for (int i = 0; i < 2; i++)
            {
                TapiCall call = TapiManager.OffHook(AddInFixture.OmegaLine);
                // The popup is up once its window is made and belongs to the popup's own thread;
                // under Mono it reads as visible a moment before that.
                Assert.True(AddInFixture.WaitUntil(() => PickUpForm.Instance.Visible && PickUpForm.Instance.Created && PickUpForm.Instance.InvokeRequired));
                call.ChangeState(CallState.Connected);
                Assert.True(AddInFixture.WaitUntil(() => !PickUpForm.Instance.Visible));
                call.ChangeState(CallState.Idle);
                // It is gone once ShowDialog has returned on its thread; under Mono that destroys
                // the window and then sets DialogResult, which would close the next popup early.
                Assert.True(AddInFixture.WaitUntil(() => !PickUpForm.Instance.IsHandleCreated && PickUpForm.Instance.DialogResult == DialogResult.Cancel));
            }
        }
    }
}
