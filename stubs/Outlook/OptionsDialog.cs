// Stand-in for Outlook's Options dialog, which can't run here: a plain form that shows each page
// the add-ins put in through OptionsPagesAdd, and whose OK applies the pages that changed.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Outlook
{
    public interface PropertyPage
    {
        bool Dirty { get; }
        void Apply();

        /// <summary>
        /// The tab's title, which Outlook reads through the page's DISPID_CAPTION.
        /// </summary>
        string Caption { get; }
    }

    public interface PropertyPageSite
    {
        void OnStatusChange();
    }

    public class PropertyPages
    {
        internal readonly List<PropertyPage> Pages = new List<PropertyPage>();

        public void Add(object Page, string Title)
        {
            Pages.Add((PropertyPage)Page);
        }
    }

    public class OptionsDialog : Form
    {
        public OptionsDialog(Application application)
        {
            PropertyPages pages = new PropertyPages();
            application.OnOptionsPagesAdd(pages);

            Text = "Options";
            TabControl tabs = new TabControl();
            tabs.Dock = DockStyle.Fill;
            Size size = new Size(300, 200);
            foreach (PropertyPage page in pages.Pages)
            {
                TabPage tab = new TabPage(page.Caption);
                tab.Controls.Add((Control)page);
                tabs.TabPages.Add(tab);
                size = new Size(System.Math.Max(size.Width, ((Control)page).Width), System.Math.Max(size.Height, ((Control)page).Height));
            }

            Button ok = new Button();
            ok.Text = "OK";
            ok.Dock = DockStyle.Bottom;
            ok.Click += delegate
            {
                foreach (PropertyPage page in pages.Pages)
                {
                    if (page.Dirty)
                        page.Apply();
                }
                Close();
            };
            AcceptButton = ok;
            ClientSize = new Size(size.Width + 16, size.Height + 40 + ok.Height);
            Controls.Add(tabs);
            Controls.Add(ok);
        }
    }
}
