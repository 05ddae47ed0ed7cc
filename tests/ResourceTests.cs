/*
 * Tests the add-in's configuration copy, its prompt for unknown callers, call journaling and its
 * options page, all against the add-in started once by the shared AddIn fixture. Calls are
 * simulated through TapiManager. Results are read from the prompts open in the process, from
 * Outlook's Journal folder, from printed output and from Settings.Default. Every setting a test
 * changes is set back in a finally block, so the other tests in the collection start from the same
 * values.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DALTEDOR.Plugin.Properties;
using JulMar.Atapi;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace DALTEDOR.Plugin.Tests
{
    [Collection("AddIn")]
    public class ResourceTests
    {
        private readonly AddInFixture m_addIn;

        public ResourceTests(AddInFixture addIn)
        {
            m_addIn = addIn;
        }

        /// <summary>
        /// Returns the visible prompt whose Number equals the number exactly as it was rung, spaces
        /// included, or null when there is none.
        /// </summary>
        private static NoUserFoundForm Prompt(string number)
        {
            return System.Windows.Forms.Application.OpenForms.OfType<NoUserFoundForm>().FirstOrDefault(f => f.Visible && f.Number == number);
        }

        /// <summary>
        /// Returns null when no such prompt appears within 5000 ms, so a test expecting no prompt
        /// waits the full five seconds.
        /// </summary>
        private static NoUserFoundForm WaitForPrompt(string number)
        {
            AddInFixture.WaitUntil(() => Prompt(number) != null, 5000);
            return Prompt(number);
        }

        /// <summary>
        /// Polls with WaitUntil's default limit of 10000 ms, long enough for a prompt that closes
        /// on its own after 2 seconds.
        /// </summary>
        private static bool WaitForNoPrompt(string number)
        {
            return AddInFixture.WaitUntil(() => Prompt(number) == null);
        }

        /// <summary>
        /// Invoke runs the click on the thread that owns the form's handle; the prompts are not
        /// created on the test thread.
        /// </summary>
        private static void Click(Form form, string button)
        {
            form.Invoke(new Action(() => ((Button)form.Controls[button]).PerformClick()));
        }

        /// <summary>
        /// Subject and body are joined with ": " so one string can be compared whole. A fragment
        /// such as "6071002" matches the entries of several numbers at once.
        /// </summary>
        private string[] JournalBodies(string text)
        {
            MAPIFolder journal = m_addIn.NameSpace.GetDefaultFolder(OlDefaultFolders.olFolderJournal);
            return journal.Items.Cast<JournalItem>().Select(i => i.Subject + ": " + i.Body).Where(b => b.Contains(text)).ToArray();
        }

        [Fact]
        public void StartCopiesTheDefaultConfigurationToThePerUserPath()
        {
            string defaultConfig = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "client.config");
            // The fixture pointed XDG_CONFIG_HOME at a new folder, so this run is the add-in's
            // first start and the copy must equal client.config beside the plugin assembly.
            Assert.Equal(File.ReadAllText(defaultConfig), File.ReadAllText(ApplicationInformation.Instance.AppConfigPath));

            // Where the per-user folder can't be made, the add-in still loads and unloads in
            // Outlook, here the example host in a process of its own.
            string host = Path.Combine(Path.GetDirectoryName(defaultConfig), "..", "..", "..", "..", "example", "bin", "Debug", "net48", "OutlookHost.exe");
            // A file is created at this path, so the host cannot make the per-user folder there.
            string notAFolder = Path.GetTempFileName();
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + host + "\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = notAFolder;
            try
            {
                using (Process process = Process.Start(start))
                {
                    // Standard error is read asynchronously while standard output is read to the
                    // end, so neither redirected pipe can fill and block the process.
                    System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
                    // The host is expected to print text starting with "Commands:" and to exit
                    // after "quit".
                    process.StandardInput.WriteLine("quit");
                    Assert.StartsWith("Commands:", process.StandardOutput.ReadToEnd());
                    Assert.True(process.WaitForExit(30000));
                    // Mono itself at times fails in a WeakReference finalizer as the process ends;
                    // only a failure of the add-in counts here.
                    Assert.True(process.ExitCode == 0 || error.Result.Contains("WeakReference`1[T].Finalize"), error.Result);
                }
            }
            finally
            {
                File.Delete(notAFolder);
            }
        }

        [Fact]
        public void UnknownCallerPromptShowsNumberAndClosesByItselfOrByClose()
        {
            // With Interval 0 the prompt is closed with its Close button; the finally block
            // restores 15, which the options page test expects as the current value.
            Settings.Default.Interval = 0;
            try
            {
                TapiManager.Ring(AddInFixture.OmegaLine, "605 100 200");
                NoUserFoundForm prompt = WaitForPrompt("605 100 200");
                Assert.NotNull(prompt);
                Assert.Equal(Plugin.Instance.PluginData.Name, prompt.Text);
                Assert.Equal("No contact was found for the number 605 100 200.", prompt.Controls["textLabel"].Text);
                Assert.Equal("Close", prompt.Controls["button1"].Text);
                Click(prompt, "button1");
                Assert.True(WaitForNoPrompt("605 100 200"));

                // With an interval of 2, the prompt must close by itself within WaitForNoPrompt's
                // limit.
                Settings.Default.Interval = 2;
                TapiManager.Ring(AddInFixture.OmegaLine, "605100201");
                Assert.NotNull(WaitForPrompt("605100201"));
                Assert.True(WaitForNoPrompt("605100201"));
            }
            finally
            {
                Settings.Default.Interval = 15;
            }
        }

        [Fact]
        public void CreateContactOpensNewContactWithNumberAndNotificationOffShowsNoPrompt()
        {
            int from = m_addIn.OutputLength;
            TapiManager.Ring(AddInFixture.OmegaLine, "605100300");
            NoUserFoundForm prompt = WaitForPrompt("605100300");
            Assert.NotNull(prompt);
            // button2 is the button that creates a contact; the new contact's business number is
            // expected to be the caller's number.
            Click(prompt, "button2");
            Assert.True(m_addIn.WaitForOutput(from, "BusinessTelephoneNumber: 605100300"));
            Assert.True(WaitForNoPrompt("605100300"));

            Settings.Default.NoUserFoundNotification = false;
            try
            {
                TapiManager.Ring(AddInFixture.OmegaLine, "605100301");
                // Null here means no prompt appeared within WaitForPrompt's 5000 ms.
                Assert.Null(WaitForPrompt("605100301"));
            }
            finally
            {
                Settings.Default.NoUserFoundNotification = true;
            }
        }

        [Fact]
        public void AnsweredAndMissedCallsAreJournaledOncePerCallWhenTheirSettingIsOn()
        {
            try
            {
                int from = m_addIn.OutputLength;
                TapiCall answered = TapiManager.Ring(AddInFixture.OmegaLine, "602 333 444");
                Assert.True(m_addIn.WaitForOutput(from, "Contact card: Bob Dvorak"));
                // Connected is reported twice before Idle, and exactly one "Received call" entry
                // must still result.
                answered.ChangeState(CallState.Connected);
                answered.ChangeState(CallState.Connected);
                answered.ChangeState(CallState.Idle);
                Assert.Equal(new[] { "Received call: Received call from Bob Dvorak." }, JournalBodies("Bob Dvorak"));

                // Without listening no caller is looked up, so the entries name the number.
                Settings.Default.Listen = false;

                // A call that goes from ringing to Idle without being connected is journaled as
                // missed.
                TapiCall missed = TapiManager.Ring(AddInFixture.OmegaLine, "607100100");
                missed.ChangeState(CallState.Idle);
                Assert.Equal(new[] { "Missed call: Missed call from number 607100100." }, JournalBodies("607100100"));

                Settings.Default.MissedCalls = false;
                Settings.Default.ReceivedCalls = false;
                // With both journal settings off, neither a missed call nor a connected call may
                // add an entry; the fragment "6071002" covers both numbers.
                TapiCall unjournaled = TapiManager.Ring(AddInFixture.OmegaLine, "607100200");
                unjournaled.ChangeState(CallState.Idle);
                unjournaled = TapiManager.Ring(AddInFixture.OmegaLine, "607100201");
                unjournaled.ChangeState(CallState.Connected);
                Assert.Empty(JournalBodies("6071002"));
            }
            finally
            {
                Settings.Default.Listen = true;
                Settings.Default.MissedCalls = true;
                Settings.Default.ReceivedCalls = true;
            }
        }

        [Fact]
        public void OptionsPageShowsTheSettingsAndApplySavesThem()
        {
            using (OptionsDialog dialog = new OptionsDialog(m_addIn.Application))
            {
                // Find searches nested controls as well. The page's parent carries the plugin's
                // name as its text.
                OptionPageControl page = (OptionPageControl)dialog.Controls.Find("OptionPageControl", true).Single();
                Assert.Equal(Plugin.Instance.PluginData.Name, page.Parent.Text);
                CheckBox listen = (CheckBox)page.Controls.Find("pluginStateCheckBox", true).Single();
                CheckBox missed = (CheckBox)page.Controls.Find("missedCallsCheckBox", true).Single();
                ComboBox interval = (ComboBox)page.Controls.Find("timeComboBox", true).Single();
                Assert.True(listen.Checked);
                Assert.True(missed.Checked);
                // These values are the defaults restored by the other tests and set by the
                // fixture's Settings.Default.Reset.
                Assert.Equal("15", interval.SelectedItem);
                Assert.Equal("2.1", page.Controls.Find("versionValueLabel", true).Single().Text);

                dialog.Show();
                listen.Checked = false;
                missed.Checked = false;
                interval.SelectedItem = "30";
                // Only listening is unchecked, yet NoUserFoundNotification is expected to be off
                // after the changes are applied.
                dialog.AcceptButton.PerformClick();
            }
            try
            {
                // Reload reads the saved values back, so the asserts prove that applying the
                // changes saved them; Reset then restores the defaults for the other tests.
                Settings.Default.Reload();
                Assert.False(Settings.Default.Listen);
                Assert.False(Settings.Default.NoUserFoundNotification);
                Assert.False(Settings.Default.MissedCalls);
                Assert.True(Settings.Default.ReceivedCalls);
                Assert.Equal(30, Settings.Default.Interval);
            }
            finally
            {
                Settings.Default.Reset();
            }
        }
    }
}
