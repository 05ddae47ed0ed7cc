/*
 * Shows a small popup at the bottom-right of the primary screen that asks the user to pick up the
 * phone and offers a Close button. One shared instance is created lazily through Instance.
 * ShowPickUpDialog and HidePickUpDialog each start a new thread. That thread either does the work
 * itself or, once the window handle exists and the thread is not its owner, posts the work to the
 * owner thread with BeginInvoke. The form is shown modally, so the showing thread stays blocked
 * until the dialog is dismissed. Call holds the TAPI call the popup relates to and is cleared on
 * hide.
 */
namespace DALTEDOR.Plugin.Omega {
    using JulMar.Atapi;
    using Microsoft.Office.Interop.Outlook;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;
    using log4net;
    using System.Reflection;

    public class PickUpForm : Form {
        /// <summary>
        /// Class logger implementation.
        /// </summary>
        private static ILog s_logger;

        /// <summary>
        /// Holds the single shared form; it is set on the first Instance access and never cleared
        /// here.
        /// </summary>
        private static PickUpForm s_pickUpForm = null;
        /// <summary>
        /// Delegate.
        /// </summary>
        private delegate void ShowFormDelegate(object args);

        /// <summary>
        /// Tapi call associated to this form. Used to disconnect the call.
        /// </summary>
        // TAPI Call to be disconnected
        private TapiCall m_call = null;

        /// <summary>
        /// Container.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Constructor.
        /// </summary>
        private PickUpForm() {
            // Set the logger for this class.
            s_logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            if (s_logger.IsDebugEnabled)
                s_logger.Debug("Constructor");

            InitializeComponent();
        }

        /// <summary>
        /// Gets/Sets the call object.
        /// </summary>
        public TapiCall Call {
            get { return m_call; }
            set { m_call = value; }
        }

        /// <summary>
        /// Close ends the modal ShowDialog, letting the thread that opened the form finish.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e) {
            if (s_logger.IsDebugEnabled)
                s_logger.Debug("btnClose_Click");

            Close();
        }

        /// <summary>
        /// Used to get singleton instance of this form.
        /// </summary>
        // Static property to the form, so only one instance can exist at a time
        public static PickUpForm Instance {
            get {
                if (s_pickUpForm == null)
                    s_pickUpForm = new PickUpForm();

                return s_pickUpForm;
            }
        }

        /// <summary>
        /// Displays the popup form with the input parameters.
        /// </summary>
        public void ShowPickUpDialog() {
            // Starting a new thread on each call means the caller returns at once, while
            // ShowDialog blocks only the new thread.
            Thread t = new Thread(new ParameterizedThreadStart(PickUpFormShow));
            t.Start();
        }

        /// <summary>
        /// Hides the popup form.
        /// </summary>
        public void HidePickUpDialog() {
            // Hiding also goes through a new thread, so the caller never waits on the form's owner
            // thread.
            Thread t = new Thread(new ParameterizedThreadStart(PickUpFormHide));
            t.Start();
        }

        /// <summary>
        /// Shows the popup form.
        /// </summary>
        /// <param name="o">arguments</param>
        private void PickUpFormShow(object o) {
            try {
                // Before the handle exists there is no thread to post to, so the first show runs
                // directly on this new thread, which then owns the form. Later calls from other
                // threads are posted to it.
                if (InvokeRequired && IsHandleCreated) {
                    BeginInvoke(new ShowFormDelegate(PickUpFormShow), new object[] { o });
                    return;
                }
                if (s_logger.IsDebugEnabled)
                    s_logger.Debug("PickUpFormShow");

                // Puts the form's bottom-right corner on the working area's corner. With a working
                // area ending at 1920 by 1040 and a 200 by 70 form, the location is (1720, 970).
                int x = Screen.PrimaryScreen.WorkingArea.Right - Width;
                int y = (Screen.PrimaryScreen.WorkingArea.Bottom - Height);

                Location = new System.Drawing.Point(x, y);

                // ShowDialog blocks until the dialog ends. If the form is already visible it
                // throws, and the catch logs the error.
                ShowDialog();
            }
            catch (System.Exception e) {
                if (s_logger.IsErrorEnabled)
                    s_logger.Error("", e);
            }
        }

        /// <summary>
        /// Hides the popup form.
        /// </summary>
        /// <param name="o">arguments</param>
        private void PickUpFormHide(object o) {
            try {
                if (InvokeRequired && IsHandleCreated) {
                    BeginInvoke(new ShowFormDelegate(PickUpFormHide), new object[] { o });
                    return;
                }
                if (s_logger.IsDebugEnabled)
                    s_logger.Debug("PickUpFormHide");

                Hide();
                // Call is cleared with every hide, so a caller that needs it must set it again
                // before the next show.
                Call = null;
            }
            catch (System.Exception e) {
                if (s_logger.IsErrorEnabled)
                    s_logger.Error("", e);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">disposing resources flag</param>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null)
                    components.Dispose();
            }

            base.Dispose(disposing);
        }

        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// Component Initialize Method
        /// </summary>
        private void InitializeComponent() {
            this.btnClose = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.btnClose.AutoSize = true;
            this.btnClose.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnClose.Location = new System.Drawing.Point(131, 4);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(60, 23);
            this.btnClose.TabIndex = 2;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(113, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Pick Up The Phone !!!";
            // 
            // PickUpForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(197, 39);
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PickUpForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "BELLAVEX Omega Plugin";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
