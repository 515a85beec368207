/*
 * Runs a page-by-page wizard. Pages are added once, hidden, and looked up by name; Next and Back
 * ask the current page where to go, and ShowPage swaps the visible page. A page's Name must be its
 * short name followed by "WizardPage", because every lookup appends that suffix. SetActive runs
 * after the new page is visible, so each page sets the button states itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using OBRODOR.EDeklaracje.Forms.Pages;

namespace Pity.Core.Wizard.Base
{
    [Flags]
    public enum WizardButton { Back = 1, Next = 2, Finish = 4 }

    /// <summary>
    /// Shows one page at a time, the first added on load. Next and Back show the page whose name
    /// the current page returns; "NoPageChange" keeps it.
    /// </summary>
    public class WizardForm : Form
    {
        private readonly List<BaseWizardPage> pages = new List<BaseWizardPage>();
        private BaseWizardPage current;
        private Button btnBack = new Button { Name = "btnBack", Text = "< &Wstecz", Location = new Point(430, 510) };
        protected Button btnNext = new Button { Name = "btnNext", Text = "&Dalej >", Location = new Point(511, 510) };
        private Button btnFinish = new Button { Name = "btnFinish", Text = "&Zakończ", Location = new Point(592, 510) };
        private Button btnCancel = new Button { Name = "btnCancel", Text = "Anuluj", Location = new Point(673, 510) };

        public WizardForm()
        {
            ClientSize = new Size(758, 545);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.AddRange(new Control[] { btnBack, btnNext, btnFinish, btnCancel });
            btnNext.Click += (s, e) => ShowPage(current.WizardNext());
            btnBack.Click += (s, e) => ShowPage(current.WizardBack());
            btnFinish.Click += (s, e) => Close();
            btnCancel.Click += (s, e) => Close();
        }

        protected void AddPage(BaseWizardPage page)
        {
            page.Visible = false;
            pages.Add(page);
            Controls.Add(page);
        }

        public BaseWizardPage GetWizardPage(string name)
        {
            // For example, "KwotaPrzychodu" finds the page named "KwotaPrzychoduWizardPage"; a
            // name with no match gives null.
            return pages.Find(p => p.Name == name + "WizardPage");
        }

        public void SetWizardButtons(WizardButton buttons)
        {
            // Each button is enabled only if its bit is set, so Back | Next (value 3) enables Back
            // and Next and disables Finish.
            btnBack.Enabled = (buttons & WizardButton.Back) != 0;
            btnNext.Enabled = (buttons & WizardButton.Next) != 0;
            btnFinish.Enabled = (buttons & WizardButton.Finish) != 0;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Replace strips the suffix to get the short name that GetWizardPage adds back, e.g.
            // "SposobWysylkiWizardPage" becomes "SposobWysylki".
            ShowPage(pages[0].Name.Replace("WizardPage", ""));
        }

        private void ShowPage(string name)
        {
            // This is the value a page returns to refuse the move; nothing is hidden or
            // reactivated.
            if (name == "NoPageChange")
                return;
            if (current != null)
                current.Visible = false;
            current = GetWizardPage(name);
            current.Visible = true;
            current.SetActive();
        }
    }
}
