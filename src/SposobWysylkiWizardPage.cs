/*
 * First page of the wizard: two radio buttons pick the authentication kind. Next routes to
 * WyborCertyfikatu for a qualified signature or to KwotaPrzychodu for authorization data.
 */
using System.Drawing;
using System.Windows.Forms;
using OBRODOR.EDeklaracje.Service;
using Pity.Core.Wizard.Base;

namespace OBRODOR.EDeklaracje.Forms.Pages
{
    /// <summary>
    /// First page: the user picks a qualified signature or authorization data.
    /// </summary>
    public class SposobWysylkiWizardPage : BaseWizardPage
    {
        /// <summary>
        /// Checked by default, so the signature path is taken unless the user switches. Both
        /// buttons share this page as their container, so checking one clears the other.
        /// </summary>
        private RadioButton rbPodpis = new RadioButton { Name = "rbPodpis", Text = "Podpis kwalifikowany", Location = new Point(40, 110), AutoSize = true, Checked = true };
        private RadioButton rbDaneAutoryzujace = new RadioButton { Name = "rbDaneAutoryzujace", Text = "Dane autoryzujące (kwota przychodu)", Location = new Point(40, 140), AutoSize = true };

        public RodzajAutentykacjiMF RodzajAutentykacji
        {
            get { return rbPodpis.Checked ? RodzajAutentykacjiMF.PodpisKwalifikowany : RodzajAutentykacjiMF.OgolnokrajowaSystemUwierzytelnieniaPodatnika; }
        }

        public SposobWysylkiWizardPage()
        {
            Name = "SposobWysylkiWizardPage";
            Title = "Sposób wysyłki";
            Description = "Wybierz, jak chcesz uwierzytelnić e-deklarację";
            Controls.AddRange(new Control[] { rbPodpis, rbDaneAutoryzujace });
        }

        protected override string OnWizardNext()
        {
            return RodzajAutentykacji == RodzajAutentykacjiMF.PodpisKwalifikowany ? "WyborCertyfikatu" : "KwotaPrzychodu";
        }

        protected override bool OnSetActive()
        {
            // Next only: as the first page it has nothing to go back to.
            Wizard.SetWizardButtons(WizardButton.Next);
            return base.OnSetActive();
        }
    }
}
