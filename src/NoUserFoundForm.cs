/*
 * Shows a small fixed-size dialog for a caller number that matched no contact. One button closes
 * it, and the other closes it and opens a new Outlook contact with the number as its business
 * phone. The constructor builds the controls and replaces their texts with resource strings. If
 * the Interval setting is nonzero, it starts a one-second timer that counts down in the first
 * button's caption and closes the form at zero. Number must be set before the form is shown,
 * because Load appends it to the label, and closing the form in any way stops the timer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

using log4net;

namespace DALTEDOR.Plugin
{
    public class NoUserFoundForm : System.Windows.Forms.Form
    {
        #region Private variables.

        /// <summary>
        /// Seconds left before the form closes itself, read from settings and lowered by one on
        /// each tick; 0 means no countdown and the timer is not started.
        /// </summary>
        int m_interval;
        /// <summary>
        /// Caller number appended to the label on Load and written into the new contact by button2.
        /// </summary>
        string m_number;

        /// <summary>
        /// One logger shared by all instances, named after the declaring type.
        /// </summary>
        private static ILog s_logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label textLabel;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label textLabel2;
        private System.Windows.Forms.Button button2;
        /// <summary>
        /// Localized caption of button1 without the countdown, kept so that each tick rebuilds the
        /// caption as base plus remaining seconds instead of appending to the previous text.
        /// </summary>
        string m_buttonText;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Disposing components also disposes timer1, because the timer was created inside that
            // container.
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(NoUserFoundForm));
            this.button1 = new System.Windows.Forms.Button();
            this.textLabel = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.textLabel2 = new System.Windows.Forms.Label();
            this.button2 = new System.Windows.Forms.Button();
            this.SuspendLayout();			
            
            // button1
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
         
            // textLabel
            resources.ApplyResources(this.textLabel, "textLabel");
            this.textLabel.Name = "textLabel";

            // timer1		
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            
            // textLabel2
            resources.ApplyResources(this.textLabel2, "textLabel2");
            this.textLabel2.Name = "textLabel2";    
            
            // button2
            resources.ApplyResources(this.button2, "button2");
            this.button2.Name = "button2";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            
            // NoUserFoundForm
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.button2);
            this.Controls.Add(this.textLabel2);
            this.Controls.Add(this.textLabel);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NoUserFoundForm";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NoUserFoundForm_FormClosing);
            this.Load += new System.EventHandler(this.NoUserFoundForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        
        /// <summary>
        /// Order matters: InitializeComponent creates the controls, SetResources overwrites their
        /// designer texts, and only then is button1's localized text captured as m_buttonText. With
        /// Interval 10 the caption becomes that text plus " 10" and the timer starts. Any exception
        /// is logged and swallowed, so the form can still be shown partly set up.
        /// </summary>
        public NoUserFoundForm()
        {
            if (s_logger.IsDebugEnabled)
            {
                s_logger.Debug(/*Method here*/"Constructor");
            }
            
            try
            {
                InitializeComponent();

                SetResources();
                
                m_buttonText = this.button1.Text;
                m_interval = DALTEDOR.Plugin.Properties.Settings.Default.Interval;
                if (m_interval != 0)
                {
                    button1.Text = m_buttonText + " " + m_interval.ToString();
                    this.timer1.Start();
                }
                else
                {
                    button1.Text = m_buttonText;
                }

            }
            catch (System.Exception ex)
            {
                if (s_logger.IsErrorEnabled)
                {
                    s_logger.Error(/*Method here*/"NoUserFoundForm constructor", ex);
                }
            }
            
        }

        /// <summary>
        /// Reads the window title from Plugin.Instance.PluginData, so Plugin.Initialize has to have
        /// run first.
        /// </summary>
        public void SetResources()
        {
            if (s_logger.IsDebugEnabled)
            {
                s_logger.Debug(/*Method here*/"SetResources");
            }

            this.Text = Plugin.Instance.PluginData.Name;
            button1.Text = DALTEDOR.Plugin.Resources.Resource.MSG_0021;
            button2.Text = DALTEDOR.Plugin.Resources.Resource.MSG_0022;
            textLabel.Text = DALTEDOR.Plugin.Resources.Resource.MSG_0023;
            textLabel2.Text = DALTEDOR.Plugin.Resources.Resource.MSG_0024;
        }

        #region Public properties.
        
        public string Number
        {
            get { return m_number; }
            set { m_number = value; }
        }
        #endregion
        #region Private event handlers.

        /// <summary>
        /// Load runs when the form is first shown, so Number must be set before ShowDialog. The
        /// label then reads the resource text, a space, the number and a period.
        /// </summary>
        void NoUserFoundForm_Load(object sender, EventArgs e)
        {
            if (s_logger.IsDebugEnabled)
            {
                s_logger.Debug("NoUserFoundForm_Load");
            }

            try
            {
                textLabel.Text += " " + m_number + ".";
                if (s_logger.IsDebugEnabled)
                {
                    s_logger.DebugFormat("xx = {0}, yy = {1}", this.Location.X, this.Location.Y);
                }
            }
            catch (System.Exception ex)
            {
                if (s_logger.IsErrorEnabled)
                {
                    s_logger.Error(/*Method here*/"NoUserFoundForm_Load", ex);
                }
            }
        }

        /// <summary>
        /// Close raises FormClosing, which stops the countdown timer.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (s_logger.IsDebugEnabled)
            {
                s_logger.Debug(/*method name*/"button1_Click");
            }

            try
            {
                Close();
            }
            catch (System.Exception ex)
            {
                if (s_logger.IsErrorEnabled)
                {
                    s_logger.Error(/*method*/"button1_Click", ex);
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs every 1000 ms and only while the timer is running. With Interval 3 the caption
        /// shows 2, then 1, and the third tick reaches 0 and closes the form.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (s_logger.IsDebugEnabled)
            {
                s_logger.Debug(/*method name*/"timer1_Tick");
            }

            try
            {
                if( --m_interval == 0)
                {
                    Close();
                }

                button1.Text = m_buttonText + " " + m_interval.ToString();
                              
            }
            catch (System.Exception ex)
            {
                if (s_logger.IsErrorEnabled)
                {
                    s_logger.Error(/*method*/"timer1_Tick", ex);
                }
            }
        }

        /// <summary>
        /// Closes the dialog and then starts Outlook through COM. It creates a contact item whose
        /// BusinessTelephoneNumber is Number and displays it non-modally with Display(false).
        /// Finally it releases each COM reference it obtained.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            if (s_logger.IsDebugEnabled)
            {
                s_logger.Debug(/*Method name*/"button2_click");
            }

            try
            {
                this.Close();

                Microsoft.Office.Interop.Outlook.Application oApp = new Microsoft.Office.Interop.Outlook.Application();
                Microsoft.Office.Interop.Outlook.NameSpace ns = oApp.GetNamespace("MAPI");
                Microsoft.Office.Interop.Outlook.MAPIFolder ct = ns.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderContacts);
                Microsoft.Office.Interop.Outlook.ContactItem ci = (Microsoft.Office.Interop.Outlook.ContactItem)oApp.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olContactItem);
                ci.BusinessTelephoneNumber = this.Number;
                ci.Display(false);

                System.Runtime.InteropServices.Marshal.ReleaseComObject(ci);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(ct);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(ns);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(oApp);

            }
            catch (System.Exception ex)
            {
                if (s_logger.IsErrorEnabled)
                {
                    s_logger.Error(/*Method name*/"", ex);
                }
            }
        }

        /// <summary>
        /// Stops the timer so no tick runs after the form has started closing, whether it closes by
        /// button, countdown or window frame.
        /// </summary>
        private void NoUserFoundForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (s_logger.IsDebugEnabled)
            {
                s_logger.Debug(/*method name*/"NoUserFoundForm_FormClosing");
            }

            try
            {
                this.timer1.Stop();
            }
            catch (System.Exception ex)
            {
                if (s_logger.IsErrorEnabled)
                {
                    s_logger.Error(/*Method name*/"NoUserFoundForm_FormClosing", ex);
                }
            }
        }
    }
}
