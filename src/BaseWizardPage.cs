/*
 * Gives every wizard page a white header panel that shows Title and Description, plus three
 * virtual steps that WizardForm reaches through the internal wrappers. An override of a step
 * returns the short name of the page to show next, which is the page's Name without "WizardPage".
 * It can instead return "NoPageChange" to stay, and the defaults always stay.
 */
using System.Drawing;
using System.Windows.Forms;
using Pity.Core.Wizard.Base;

namespace OBRODOR.EDeklaracje.Forms.Pages
{
    /// <summary>
    /// A wizard page: its title and description in the top panel, and the steps the wizard calls.
    /// </summary>
    public class BaseWizardPage : UserControl
    {
        /// <summary>
        /// Protected and docked to the top at 74 pixels, so subclasses place their own controls
        /// below it, from about y = 85 down.
        /// </summary>
        protected Panel panelTop = new Panel { Dock = DockStyle.Top, Height = 74, BackColor = Color.White };
        private Label lblTitle = new Label { Location = new Point(12, 10), AutoSize = true, Font = new Font("Georgia", 12F, FontStyle.Bold) };
        private Label lblDescription = new Label { Location = new Point(24, 40), AutoSize = true };

        public BaseWizardPage()
        {
            Size = new Size(758, 463);
            panelTop.Controls.AddRange(new Control[] { lblTitle, lblDescription });
            Controls.Add(panelTop);
        }

        public string Title { get { return lblTitle.Text; } set { lblTitle.Text = value; } }
        public string Description { get { return lblDescription.Text; } set { lblDescription.Text = value; } }
        /// <summary>
        /// Null until the page sits inside a form; AddPage puts it into the wizard's Controls
        /// before any step runs.
        /// </summary>
        public WizardForm Wizard { get { return (WizardForm)FindForm(); } }

        protected virtual string OnWizardNext() { return "NoPageChange"; }
        protected virtual string OnWizardBack() { return "NoPageChange"; }
        protected virtual bool OnSetActive() { return true; }

        /// <summary>
        /// These internal bridges let WizardForm call the protected overrides without making them
        /// public.
        /// </summary>
        internal string WizardNext() { return OnWizardNext(); }
        internal string WizardBack() { return OnWizardBack(); }
        internal bool SetActive() { return OnSetActive(); }
    }
}
