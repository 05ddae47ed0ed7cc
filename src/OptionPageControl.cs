/*
 * Provides the plugin's options page, a Windows Forms user control that Outlook hosts through its
 * PropertyPage interface. The constructor builds the controls and fills the product labels. It
 * then loads saved settings into private fields and controls through Init, localizes captions
 * through SetResources, and marks the page clean. When the control loads, it fetches its Outlook
 * property page site by reflection. After that, every control event sets the dirty flag and
 * notifies that site. Apply copies the control state back into the fields and application settings
 * and saves them; the static Notification flag carries the notification choice to code that holds
 * no instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Microsoft.Office.Interop.Outlook;

using System.Xml.Schema;
using log4net;

namespace DALTEDOR.Plugin
    {
    /// <summary>
    /// Implements the Outlook PropertyPage members Dirty, Apply, GetPageInfo and Caption. m_dirty
    /// and m_site connect the control event handlers to the host.
    /// </summary>
    public class OptionPageControl : UserControl, PropertyPage
        {
        #region Constructor

        /// <summary>
        /// Shared by all instances; each constructor assigns it again before any other member logs.
        /// </summary>
        private static ILog s_logger = null;
        /// <summary>
        /// True once any control event has fired since the constructor finished or since the last
        /// Apply that reached its end; the host reads it through Dirty.
        /// </summary>
        private bool m_dirty;
        /// <summary>
        /// Page title handed to the host through Caption; set once in the constructor.
        /// </summary>
        private string m_caption = String.Empty;

        public OptionPageControl(string caption)
            {
            s_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            if (s_logger.IsDebugEnabled)
                {
                s_logger.Debug("Constructor");
                }

            try
                {
                InitializeComponent();
                this.m_caption = caption;

                // Puts an extra entry ahead of the designer's entries. Init and Apply treat index
                // 0 as an interval of 0, while every later entry must parse as an int.
                this.timeComboBox.Items.Insert(0, Resources.Resource.MSG_0001);

                versionValueLabel.Text = Plugin.Instance.PluginData.Version.ToString();
                productNameValueLabel.Text = Plugin.Instance.PluginData.Name;

                Init();
                SetResources();
                // Init and the insertion above change checkbox and combo box state, which raises
                // the change handlers and sets m_dirty, so resetting it here keeps a freshly
                // opened page clean. m_site is still null at this point, so those changes never
                // reach the host as status changes.
                this.m_dirty = false;
                }
            catch (System.Exception err)
                {
                // Failures are only logged, so the page can still appear with part of its setup
                // done.
                if (s_logger.IsErrorEnabled)
                    {
                    s_logger.Error("OptionPageControl constructor", err);
                    }
                }
            }
        #endregion

        #region SetResources
        /// <summary>
        /// Replaces designer captions with texts from Resources.Resource; the constructor calls it
        /// after Init.
        /// </summary>
        public void SetResources()
            {
            if (s_logger.IsDebugEnabled)
                {
                s_logger.Debug("SetResources");                
                }

            this.groupBox1.Text = Resources.Resource.MSG_0009;

            this.informationGroupBox.Text = Resources.Resource.MSG_0010;

            this.label2.Text = Resources.Resource.MSG_0011;

            this.missedCallsCheckBox.Text = Resources.Resource.MSG_0012;

            this.name1.Text = Resources.Resource.MSG_0013;

            this.name2.Text = Resources.Resource.MSG_0014;

            this.notificationCheckBox.Text = Resources.Resource.MSG_0015;

            this.pluginStateGroupBox.Text = Resources.Resource.MSG_0016;

            this.pluginStateCheckBox.Text = Resources.Resource.MSG_0017;

            this.productNameLabel.Text = Resources.Resource.MSG_0018;

            this.receivedCallsCheckBox.Text = Resources.Resource.MSG_0019;

            this.versionLabel.Text = Resources.Resource.MSG_0020;
            }
        #endregion

        #region Private Field
        
        /// <summary>
        /// Values as last loaded by Init or written by Apply; Apply compares them with the controls
        /// and writes all of them back to the settings.
        /// </summary>
        private bool m_listen;
        private bool m_notification;
        private bool m_missedCalls;
        private bool m_receivedCalls;
        private int m_interval;
        /// <summary>
        /// Static mirror of m_notification, updated by Init and Apply, so other code can read the
        /// choice without an instance of this page; all instances share it.
        /// </summary>
        public static bool Notification = false;

        #endregion

        #region Load Init

        /// <summary>
        /// Copies the saved application settings into the fields, then from the fields into the
        /// controls.
        /// </summary>
        public void Init()
            {
            if (s_logger.IsDebugEnabled)
                {
                s_logger.Debug("Init");
                }

            this.m_listen = DALTEDOR.Plugin.Properties.Settings.Default.Listen;
            this.m_notification = DALTEDOR.Plugin.Properties.Settings.Default.NoUserFoundNotification;
            this.m_missedCalls = DALTEDOR.Plugin.Properties.Settings.Default.MissedCalls;
            this.m_receivedCalls = DALTEDOR.Plugin.Properties.Settings.Default.ReceivedCalls;
            this.m_interval = DALTEDOR.Plugin.Properties.Settings.Default.Interval;

            Notification = this.m_notification;

            notificationCheckBox.Checked = m_notification;
            // The notification option is usable only while listening is on, and the time combo box
            // only when both listening and notification are on.
            notificationCheckBox.Enabled = m_listen;
            missedCallsCheckBox.Checked = m_missedCalls;
            receivedCallsCheckBox.Checked = m_receivedCalls;
            // Interval 0 maps to the inserted first entry; any other value selects by text, for
            // example 30 selects an item whose text is "30".
            if (m_interval == 0)
                {
                timeComboBox.SelectedIndex = 0;
                }
            else
                {
                timeComboBox.SelectedItem = m_interval.ToString();
                }
                 
            timeComboBox.Enabled = (m_listen && m_notification);
            // Set last; when the value changes, pluginStateCheckBox_CheckedChanged runs and
            // reapplies the notification checkbox's Enabled state.
            pluginStateCheckBox.Checked = m_listen;
            }
        #endregion

        #region PropertyPage methods
        
        /// <summary>
        /// Leaves both ref arguments unchanged, so the host gets no help file or help context.
        /// </summary>
        public void GetPageInfo(ref string HelpFile, ref int HelpContext)
            {
            if (s_logger.IsDebugEnabled)
                {
                s_logger.Debug("GetPageInfo");
                }
            }

        /// <summary>
        /// The host reads this after OnStatusChange to learn whether the page has unapplied edits.
        /// </summary>
        public bool Dirty
            {
            get
                {
                return (this.m_dirty);
                }
            }

        /// <summary>
        /// Writes control state to the fields, the static Notification flag and the application
        /// settings, then saves.
        /// </summary>
        public void Apply()
            {
            if (s_logger.IsDebugEnabled)
                {
                s_logger.Debug("Apply");
                }

            try
                {
                // Each if/else pair changes a field only when it differs from its control, so
                // afterwards every field equals its control's state; the branches mainly exist to
                // log each change.
                if ((m_listen) && (!pluginStateCheckBox.Checked))
                    {
                    if (s_logger.IsDebugEnabled)
                        {
                        s_logger.Debug("Disable listening");
                        }
                    m_listen = false;
                    }
                else if ((!m_listen) && (pluginStateCheckBox.Checked))
                    {
                    if (s_logger.IsDebugEnabled)
                        {
                        s_logger.Debug("Enable listening");
                        }
                    m_listen = true;
                    }

                if ((m_notification) && (!notificationCheckBox.Checked))
                    {
                    if (s_logger.IsDebugEnabled)
                        {
                        s_logger.Debug("Disable notification");
                        }
                    m_notification = false;
                    Notification = false;
                    }
                else if ((!m_notification) && (notificationCheckBox.Checked))
                    {
                    if (s_logger.IsDebugEnabled)
                        {
                        s_logger.Debug("Enable notification");
                        }
                    m_notification = true;
                    Notification = true;
                    }

                if ((m_missedCalls) && (!missedCallsCheckBox.Checked))
                    {
                    if (s_logger.IsDebugEnabled)
                        {
                        s_logger.Debug("Enable missed calls information");
                        }
                    m_missedCalls = false;
                    }
                else if ((!m_missedCalls) && (missedCallsCheckBox.Checked))
                    {
                    if (s_logger.IsDebugEnabled)
                        {
                        s_logger.Debug("Disable missed calls information");
                        }
                    m_missedCalls = true;
                    }

                if ((m_receivedCalls) && (!receivedCallsCheckBox.Checked))
                    {
                    if (s_logger.IsDebugEnabled)
                        {
                        s_logger.Debug("Enable received calls information");
                        }
                    m_receivedCalls = false;
                    }
                else if ((!m_receivedCalls) && (receivedCallsCheckBox.Checked))
                    {
                    if (s_logger.IsDebugEnabled)
                        {
                        s_logger.Debug("Disable received calls information");
                        }
                    m_receivedCalls = true;
                    }


                // Compares as text: with a stored 15 and an item "15" selected, nothing changes.
                // If the first entry is selected, m_interval becomes 0 whatever that entry's text
                // is, so its label never has to parse as a number.
                if (m_interval.ToString() != timeComboBox.SelectedItem.ToString())
                    {
                    if (s_logger.IsDebugEnabled)
                        {
                        s_logger.Debug("Change time to close notification window");
                        }

                    if (timeComboBox.SelectedIndex == 0)
                        {
                        m_interval = 0;
                        }
                    else
                        {
                        m_interval = int.Parse(timeComboBox.SelectedItem.ToString());
                        }
                    }

                //save properties
                DALTEDOR.Plugin.Properties.Settings.Default.Listen = m_listen;
                DALTEDOR.Plugin.Properties.Settings.Default.NoUserFoundNotification = m_notification;
                DALTEDOR.Plugin.Properties.Settings.Default.MissedCalls = m_missedCalls;
                DALTEDOR.Plugin.Properties.Settings.Default.ReceivedCalls = m_receivedCalls;
                DALTEDOR.Plugin.Properties.Settings.Default.Interval = m_interval;

                // Persists the values through the .NET application settings store, so the next
                // Init reads them back.
                DALTEDOR.Plugin.Properties.Settings.Default.Save();

                // Only a page whose settings were saved reports itself clean.
                this.m_dirty = false;
                }
            catch (System.Exception err)
                {
                // Errors are only logged; fields changed before the failure keep their new values
                // even if the settings were not saved.
                if (s_logger.IsErrorEnabled)
                    {
                    s_logger.Error("", err);
                    }
                }

            // Logs the values held in Settings.Default, whether or not the save above succeeded.
            if (s_logger.IsDebugEnabled)
                {
                s_logger.DebugFormat("Listen: {0}", DALTEDOR.Plugin.Properties.Settings.Default.Listen);
                s_logger.DebugFormat("NoUserFoundNotification: {0}", DALTEDOR.Plugin.Properties.Settings.Default.NoUserFoundNotification);
                }
            }

        /// <summary>
        /// Dispatch id -518 is the standard OLE caption id; the host reads the page title through
        /// it.
        /// </summary>
        [DispId(-518)]
        public string Caption
            {
            get
                {
                return (this.m_caption);
                }
            }
        #endregion

        #region Private method(s)

        /// <summary>
        /// Obtains the OLE client site that the container gave this control and stores it in m_site
        /// as an Outlook PropertyPageSite.
        /// </summary>
        private void GetSite()
            {
            if (s_logger.IsDebugEnabled)
                {
                s_logger.Debug("GetSite");
                }

            Type thisType = typeof(object);

            // Locates System.Windows.Forms.dll by swapping the file name in the code base of
            // mscorlib, the assembly holding System.Object. It then drops the file URL prefix so
            // AssemblyName can read the file's full name.
            string assemblyString = Regex.Replace(thisType.Assembly.CodeBase, "mscorlib.dll", "System.Windows.Forms.dll");
            assemblyString = Regex.Replace(assemblyString, "file:///", "");
            assemblyString = AssemblyName.GetAssemblyName(assemblyString).FullName;

            // UnsafeNativeMethods.IOleObject is a non-public Windows Forms interface that Control
            // implements. Invoking its GetClientSite on this control returns the site set by the
            // container. If a lookup returns null, the next call throws, OptionPageControl_Load
            // logs the error, and m_site stays null.
            Type UnsafeNativeMethodsType = Type.GetType(Assembly.CreateQualifiedName(assemblyString, "System.Windows.Forms.UnsafeNativeMethods"));
            Type IOleObjectType = UnsafeNativeMethodsType.GetNestedType("IOleObject");
            
            MethodInfo clientSiteMethodInfo = IOleObjectType.GetMethod("GetClientSite");
            object Site = clientSiteMethodInfo.Invoke(this, null);
            this.m_site = (Microsoft.Office.Interop.Outlook.PropertyPageSite)Site;
            }

        #endregion

        #region Control events handlers
        /// <summary>
        /// Unchecking listening also disables and unchecks notification. That raises
        /// notificationCheckBox_CheckedChanged, which disables the time combo box.
        /// </summary>
        private void pluginStateCheckBox_CheckedChanged(object sender, EventArgs e)
            {
            if (s_logger.IsDebugEnabled)
                {
                s_logger.Debug("pluginStateCheckBox_CheckedChanged");
                }
 
            try
                {
                notificationCheckBox.Enabled = pluginStateCheckBox.Checked;
                if (!notificationCheckBox.Enabled)
                    {
                    notificationCheckBox.Checked = false;
                    }
                
                this.m_dirty = true;
                // m_site is null until GetSite succeeds during Load; OnStatusChange asks the host
                // to read Dirty again.
                if (this.m_site != null)
                    {
                    this.m_site.OnStatusChange();
                    }
                }
            catch (System.Exception err)
                {
                if (s_logger.IsErrorEnabled)
                    {
                    s_logger.Error("pluginStateCheckBox_CheckedChanged", err);
                    }
                }
            }

        /// <summary>
        /// Keeps the time combo box usable only while notification is checked.
        /// </summary>
        private void notificationCheckBox_CheckedChanged(object sender, EventArgs e)
            {
            if (s_logger.IsDebugEnabled)
                {
                s_logger.Debug("checkBox1_CheckedChanged");
                }

            try
                {
                //set the time control
                timeComboBox.Enabled = notificationCheckBox.Checked;

                //set the flag
                this.m_dirty = true;
                if (this.m_site != null)
                    {
                    this.m_site.OnStatusChange();
                    }
                }
            catch (System.Exception err)
                {
                if (s_logger.IsErrorEnabled)
                    {
                    s_logger.Error("notificationCheckBox_CheckedChanged", err);
                    }
                }
            }

        /// <summary>
        /// Any selection change marks the page dirty; the chosen interval is only read in Apply.
        /// </summary>
        private void timeComboBox_SelectedIndexChanged(object sender, EventArgs e)
            {
            if (s_logger.IsDebugEnabled)
                {
                s_logger.Debug("timeComboBox_SelectedIndexChanged");
                }
            
            try
                {
                this.m_dirty = true;
                if (this.m_site != null)
                    {
                    this.m_site.OnStatusChange();
                    }
                }
            catch (System.Exception err)
                {
                if (s_logger.IsErrorEnabled)
                    {
                    s_logger.Error("timeComboBox_SelectedIndexChanged", err);
                    }
                }
            }

        /// <summary>
        /// Only marks the page dirty; the checkbox value is read in Apply.
        /// </summary>
        private void missedCallsCheckBox_CheckedChanged(object sender, EventArgs e)
            {
            if (s_logger.IsDebugEnabled)
                {
                s_logger.Debug("addressesComboBox_SelectedIndexChanged");
                }

            try
                {
                this.m_dirty = true;
                if (this.m_site != null)
                    {
                    this.m_site.OnStatusChange();
                    }
                }
            catch (System.Exception err)
                {
                if (s_logger.IsErrorEnabled)
                    {
                    s_logger.Error("missedCAllsCheckBox_CheckedChanged", err);
                    }
                }
            }

        /// <summary>
        /// Only marks the page dirty; the checkbox value is read in Apply.
        /// </summary>
        private void receivedCallsCheckBox_CheckedChanged(object sender, EventArgs e)
            {
            if (s_logger.IsDebugEnabled)
                {
                s_logger.Debug("addressesComboBox_SelectedIndexChanged");
                }

            try
                {
                this.m_dirty = true;
                if (this.m_site != null)
                    {
                    this.m_site.OnStatusChange();
                    }
                }
            catch (System.Exception err)
                {
                if (s_logger.IsErrorEnabled)
                    {
                    s_logger.Error("receivedCallsCheckBox_CheckedChanged", err);
                    }
                }
            }

        /// <summary>
        /// Runs when the control is first loaded: it reapplies the notification state and then
        /// looks up the host site.
        /// </summary>
        private void OptionPageControl_Load(object sender, EventArgs e)
            {
            if (s_logger.IsDebugEnabled)
                {
                s_logger.Debug("OnPageControl_Load");
                }
                
            try
                {
                notificationCheckBox.Checked = this.m_notification;
                // Runs after the constructor, so the handler calls raised by Init never send
                // status changes to the host.
                this.GetSite();
                }
            catch (System.Exception err)
                {
                if (s_logger.IsErrorEnabled)
                    {
                    s_logger.Error("OptionPageControl_Load", err);
                    }
                }
            }

        /// <summary>
        /// Designer controls; informationGroupBox holds the product name and version labels filled
        /// in by the constructor.
        /// </summary>
        private System.Windows.Forms.GroupBox informationGroupBox;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label name2;
        private System.Windows.Forms.Label name1;
        private System.Windows.Forms.Label homePageValueLabel;
        private System.Windows.Forms.Label productNameLabel;
        private System.Windows.Forms.Label versionValueLabel;
        private System.Windows.Forms.Label productNameValueLabel;
        private System.Windows.Forms.Label versionLabel;

        private System.Windows.Forms.GroupBox pluginStateGroupBox;

        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Holds the inserted first entry followed by the designer's resource strings; DropDownList
        /// style limits it to those entries.
        /// </summary>
        private System.Windows.Forms.ComboBox timeComboBox;
        private System.Windows.Forms.CheckBox notificationCheckBox;
        private System.Windows.Forms.CheckBox pluginStateCheckBox;


        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox receivedCallsCheckBox;
        private System.Windows.Forms.CheckBox missedCallsCheckBox;

        #endregion

        #region Dispose & InitializeComponent

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Host site used to report status changes; null until GetSite succeeds.
        /// </summary>
        PropertyPageSite m_site;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
            {
            // Releases designer components only on explicit disposal, then lets the base class
            // free the control itself.
            if (disposing && (components != null))
                {
                components.Dispose();
                }
            base.Dispose(disposing);
            }


        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
            {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionPageControl));
            this.informationGroupBox = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.name2 = new System.Windows.Forms.Label();
            this.name1 = new System.Windows.Forms.Label();
            this.homePageValueLabel = new System.Windows.Forms.Label();
            this.productNameLabel = new System.Windows.Forms.Label();
            this.versionValueLabel = new System.Windows.Forms.Label();
            this.productNameValueLabel = new System.Windows.Forms.Label();
            this.versionLabel = new System.Windows.Forms.Label();
            this.pluginStateGroupBox = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.timeComboBox = new System.Windows.Forms.ComboBox();
            this.notificationCheckBox = new System.Windows.Forms.CheckBox();
            this.pluginStateCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.receivedCallsCheckBox = new System.Windows.Forms.CheckBox();
            this.missedCallsCheckBox = new System.Windows.Forms.CheckBox();
            this.informationGroupBox.SuspendLayout();
            this.pluginStateGroupBox.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // informationGroupBox
            // 
            this.informationGroupBox.Controls.Add(this.label1);
            this.informationGroupBox.Controls.Add(this.name2);
            this.informationGroupBox.Controls.Add(this.name1);
            this.informationGroupBox.Controls.Add(this.homePageValueLabel);
            this.informationGroupBox.Controls.Add(this.productNameLabel);
            this.informationGroupBox.Controls.Add(this.versionValueLabel);
            this.informationGroupBox.Controls.Add(this.productNameValueLabel);
            this.informationGroupBox.Controls.Add(this.versionLabel);
            resources.ApplyResources(this.informationGroupBox, "informationGroupBox");
            this.informationGroupBox.Name = "informationGroupBox";
            this.informationGroupBox.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // name2
            // 
            resources.ApplyResources(this.name2, "name2");
            this.name2.Name = "name2";
            // 
            // name1
            // 
            resources.ApplyResources(this.name1, "name1");
            this.name1.Name = "name1";
            // 
            // homePageValueLabel
            // 
            resources.ApplyResources(this.homePageValueLabel, "homePageValueLabel");
            this.homePageValueLabel.Name = "homePageValueLabel";
            // 
            // productNameLabel
            // 
            resources.ApplyResources(this.productNameLabel, "productNameLabel");
            this.productNameLabel.Name = "productNameLabel";
            // 
            // versionValueLabel
            // 
            resources.ApplyResources(this.versionValueLabel, "versionValueLabel");
            this.versionValueLabel.Name = "versionValueLabel";
            // 
            // productNameValueLabel
            // 
            resources.ApplyResources(this.productNameValueLabel, "productNameValueLabel");
            this.productNameValueLabel.Name = "productNameValueLabel";
            // 
            // versionLabel
            // 
            resources.ApplyResources(this.versionLabel, "versionLabel");
            this.versionLabel.Name = "versionLabel";
            // 
            // pluginStateGroupBox
            // 
            this.pluginStateGroupBox.Controls.Add(this.label2);
            this.pluginStateGroupBox.Controls.Add(this.timeComboBox);
            this.pluginStateGroupBox.Controls.Add(this.notificationCheckBox);
            this.pluginStateGroupBox.Controls.Add(this.pluginStateCheckBox);
            resources.ApplyResources(this.pluginStateGroupBox, "pluginStateGroupBox");
            this.pluginStateGroupBox.Name = "pluginStateGroupBox";
            this.pluginStateGroupBox.TabStop = false;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // timeComboBox
            // 
            this.timeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.timeComboBox.FormattingEnabled = true;
            this.timeComboBox.Items.AddRange(new object[] {
            resources.GetString("timeComboBox.Items"),
            resources.GetString("timeComboBox.Items1"),
            resources.GetString("timeComboBox.Items2"),
            resources.GetString("timeComboBox.Items3"),
            resources.GetString("timeComboBox.Items4"),
            resources.GetString("timeComboBox.Items5"),
            resources.GetString("timeComboBox.Items6"),
            resources.GetString("timeComboBox.Items7")});
            resources.ApplyResources(this.timeComboBox, "timeComboBox");
            this.timeComboBox.Name = "timeComboBox";
            this.timeComboBox.SelectedIndexChanged += new System.EventHandler(this.timeComboBox_SelectedIndexChanged);
            // 
            // notificationCheckBox
            // 
            resources.ApplyResources(this.notificationCheckBox, "notificationCheckBox");
            this.notificationCheckBox.Name = "notificationCheckBox";
            this.notificationCheckBox.UseVisualStyleBackColor = true;
            this.notificationCheckBox.CheckedChanged += new System.EventHandler(this.notificationCheckBox_CheckedChanged);
            // 
            // pluginStateCheckBox
            // 
            resources.ApplyResources(this.pluginStateCheckBox, "pluginStateCheckBox");
            this.pluginStateCheckBox.Name = "pluginStateCheckBox";
            this.pluginStateCheckBox.UseVisualStyleBackColor = true;
            this.pluginStateCheckBox.CheckedChanged += new System.EventHandler(this.pluginStateCheckBox_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.receivedCallsCheckBox);
            this.groupBox1.Controls.Add(this.missedCallsCheckBox);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // receivedCallsCheckBox
            // 
            resources.ApplyResources(this.receivedCallsCheckBox, "receivedCallsCheckBox");
            this.receivedCallsCheckBox.Name = "receivedCallsCheckBox";
            this.receivedCallsCheckBox.UseVisualStyleBackColor = true;
            this.receivedCallsCheckBox.CheckedChanged += new System.EventHandler(this.receivedCallsCheckBox_CheckedChanged);
            // 
            // missedCallsCheckBox
            // 
            resources.ApplyResources(this.missedCallsCheckBox, "missedCallsCheckBox");
            this.missedCallsCheckBox.Name = "missedCallsCheckBox";
            this.missedCallsCheckBox.UseVisualStyleBackColor = true;
            this.missedCallsCheckBox.CheckedChanged += new System.EventHandler(this.missedCallsCheckBox_CheckedChanged);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.pluginStateGroupBox);
            this.Controls.Add(this.informationGroupBox);
            this.Name = "OptionPageControl";
            this.Load += new System.EventHandler(this.OptionPageControl_Load);
            this.informationGroupBox.ResumeLayout(false);
            this.informationGroupBox.PerformLayout();
            this.pluginStateGroupBox.ResumeLayout(false);
            this.pluginStateGroupBox.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            }

        #endregion
        }
    }
