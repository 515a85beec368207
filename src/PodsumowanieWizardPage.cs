/*
 * Shows the outcome of the send when the last page becomes active. It reads the reference number
 * and the UPO response kept by the WysylaneDane page.
 */
using System.Drawing;
using System.Windows.Forms;
using Pity.Core.Wizard.Base;

namespace OBRODOR.EDeklaracje.Forms.Pages
{
    /// <summary>
    /// Last page: the reference number, the UPO status and the UPO itself.
    /// </summary>
    public class PodsumowanieWizardPage : BaseWizardPage
    {
        private Label lblRefId = new Label { Name = "lblRefId", Location = new Point(12, 85), Size = new Size(730, 20) };
        private Label lblStatus = new Label { Name = "lblStatus", Location = new Point(12, 108), Size = new Size(730, 20) };
        private TextBox txtUpo = new TextBox { Name = "txtUpo", Location = new Point(12, 135), Size = new Size(734, 320), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both };

        public PodsumowanieWizardPage()
        {
            Name = "PodsumowanieWizardPage";
            Title = "Podsumowanie";
            Description = "Wynik wysyłki e-deklaracji i Urzędowe Poświadczenie Odbioru";
            Controls.AddRange(new Control[] { lblRefId, lblStatus, txtUpo });
        }

        protected override bool OnSetActive()
        {
            // Only Finish is enabled, so there is no way back from here.
            Wizard.SetWizardButtons(WizardButton.Finish);
            WysylaneDaneWizardPage wysylaneDane = (WysylaneDaneWizardPage)Wizard.GetWizardPage("WysylaneDane");
            lblRefId.Text = "Numer referencyjny: " + wysylaneDane.RefId;
            // UPO must already hold a response when this page is shown. A status of 200 reads as
            // "Status: 200 - " followed by statusOpis.
            lblStatus.Text = "Status: " + wysylaneDane.UPO.status + " - " + wysylaneDane.UPO.statusOpis;
            txtUpo.Text = wysylaneDane.UPO.upo;
            return base.OnSetActive();
        }
    }
}
