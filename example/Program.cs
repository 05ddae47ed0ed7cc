// Plays Outlook's and the phone's part for the add-in, which neither can here: it fills the
// stand-in Outlook's store, registers one Omega line, loads the add-in as Outlook does, and then
// turns typed commands into what a user does in Outlook and on the phone.
using System;
using System.IO;
using DALTEDOR.Plugin;
using Extensibility;
using JulMar.Atapi;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    public static class Program
    {
        private const string LineName = "Line 101";
        private const string Usage = "Commands: contact folder path; full name; number | number full name; number | delete full name | ring number | answer | hangup | lift | options | journal | quit";
        private static readonly Application s_application = new Application();
        private static readonly NameSpace s_namespace = s_application.GetNamespace("MAPI");
        private static TapiCall s_call;

        [STAThread]
        public static void Main(string[] args)
        {
            // The optional first argument names a file of contacts, one per line, in the same
            // "folder path; full name; number" form as the contact command; blank lines are
            // skipped.
            if (args.Length > 0)
            {
                foreach (string line in File.ReadAllLines(args[0]))
                {
                    if (line.Trim().Length > 0)
                        SaveContact(line.Split(';'));
                }
            }
            // A TapiManager copies the registered lines when it initializes, so the line is
            // registered before the add-in is loaded.
            TapiManager.RegisterLine(LineName, "BRILEVIO OMEGA");

            Connect connect = new Connect();
            Array custom = new object[0];
            // The add-in gets the same startup calls Outlook makes, in this order: OnConnection,
            // then OnAddInsUpdate, then OnStartupComplete, each with an empty custom array.
            connect.OnConnection(s_application, ext_ConnectMode.ext_cm_Startup, connect, ref custom);
            connect.OnAddInsUpdate(ref custom);
            connect.OnStartupComplete(ref custom);

            Console.WriteLine(Usage);
            string command;
            // The loop ends at end of input, where ReadLine gives null, or at "quit".
            while ((command = Console.ReadLine()) != null && command.Trim() != "quit")
            {
                if (!Run(command.Trim()))
                    Console.WriteLine(Usage);
            }

            // Shutdown mirrors startup: OnBeginShutdown comes before OnDisconnection.
            connect.OnBeginShutdown(ref custom);
            connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            // Outlook's process ends here, with any popup thread of the add-in still open.
            Environment.Exit(0);
        }

        /// <summary>
        /// Returns false for an unknown verb or the wrong number of fields, so Main prints the
        /// usage again.
        /// </summary>
        private static bool Run(string command)
        {
            // The verb is the text before the first space, and the rest is split on ';'. For
            // example "number Ann Lee; 555" gives verb "number" and fields "Ann Lee" and " 555",
            // which are trimmed where used.
            int space = command.IndexOf(' ');
            string verb = space < 0 ? command : command.Substring(0, space);
            string[] fields = space < 0 ? new string[0] : command.Substring(space + 1).Split(';');
            // Only number and delete need a contact. It is the first one with exactly that full
            // name, searched from the mailbox root.
            ContactItem contact = (verb == "number" || verb == "delete") && fields.Length > 0 ? FindContact(s_namespace.Folders.GetFirst(), fields[0].Trim()) : null;
            switch (verb)
            {
                case "contact":
                    if (fields.Length != 3)
                        return false;
                    SaveContact(fields);
                    return true;
                case "number":
                    if (contact == null || fields.Length != 2)
                        return false;
                    // Only the business number is set. Saving an already saved contact fires
                    // ItemChange on its folder's Items rather than ItemAdd.
                    contact.BusinessTelephoneNumber = fields[1].Trim();
                    contact.Save();
                    return true;
                case "delete":
                    if (contact == null)
                        return false;
                    contact.Delete();
                    return true;
                case "ring":
                    if (fields.Length != 1)
                        return false;
                    // The typed number becomes the caller ID of a new call that starts in
                    // Offering. It replaces any earlier call held in s_call.
                    s_call = TapiManager.Ring(LineName, fields[0].Trim());
                    return true;
                case "answer":
                case "hangup":
                    if (s_call == null)
                        return false;
                    // Answer moves the last rung or lifted call to Connected, and hangup moves it
                    // to Idle.
                    s_call.ChangeState(verb == "answer" ? CallState.Connected : CallState.Idle);
                    return true;
                case "lift":
                    // Lifting makes a call with no caller ID that starts at Dialtone.
                    s_call = TapiManager.OffHook(LineName);
                    return true;
                case "options":
                    // The dialog's tabs are the pages the add-in hands over through
                    // OptionsPagesAdd while the dialog is built.
                    using (OptionsDialog dialog = new OptionsDialog(s_application))
                        dialog.ShowDialog();
                    System.Windows.Forms.Application.DoEvents();
                    return true;
                case "journal":
                    foreach (JournalItem item in s_namespace.GetDefaultFolder(OlDefaultFolders.olFolderJournal).Items)
                        Console.WriteLine("{0}: {1}", item.Subject, item.Body);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Saves a contact from "folder path; full name; number", making missing folders.
        /// </summary>
        private static void SaveContact(string[] fields)
        {
            // Paths start under the mailbox root, so "Contacts/Friends" reuses the default
            // Contacts folder and makes Friends inside it if it is missing.
            MAPIFolder folder = s_namespace.Folders.GetFirst();
            foreach (string name in fields[0].Trim().Split('/'))
            {
                Folders folders = folder.Folders;
                MAPIFolder child = folders.GetFirst();
                // Subfolders are matched by exact, case-sensitive name, and only the first match
                // is used.
                while (child != null && child.Name != name)
                    child = folders.GetNext();
                folder = child ?? folders.Add(name, OlDefaultFolders.olFolderContacts);
            }
            // Items.Add gives an unsaved contact bound to the folder. Save then assigns its
            // EntryID and fires ItemAdd.
            ContactItem contact = (ContactItem)folder.Items.Add();
            contact.FullName = fields[1].Trim();
            contact.BusinessTelephoneNumber = fields[2].Trim();
            contact.Save();
        }

        /// <summary>
        /// Depth-first search: this folder's own items come first, then each subfolder in turn.
        /// Returns null when no contact anywhere has that full name.
        /// </summary>
        private static ContactItem FindContact(MAPIFolder folder, string fullName)
        {
            foreach (object item in folder.Items)
            {
                ContactItem contact = item as ContactItem;
                if (contact != null && contact.FullName == fullName)
                    return contact;
            }
            Folders folders = folder.Folders;
            ContactItem found = null;
            // The walk over subfolders stops as soon as a deeper call finds the contact.
            for (MAPIFolder child = folders.GetFirst(); child != null && found == null; child = folders.GetNext())
                found = FindContact(child, fullName);
            return found;
        }
    }
}
