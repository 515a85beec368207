/*
 * Builds the e-declaration wizard around one loaded declaration and the chosen gateway kind. It
 * also keeps the bytes to send where any page can reach them by casting Wizard to this type.
 */
using OBRODOR.EDeklaracje.Forms.Pages;
using OBRODOR.EDeklaracje.Service;
using Pity.Core.Wizard.Base;
using Pity.Documents;

namespace OBRODOR.EDeklaracje.Forms
{
    /// <summary>
    /// The e-declaration wizard: holds the declaration, the bytes to send and the gateway kind.
    /// </summary>
    public class EDeklaracjeWizardForm : WizardForm
    {
        public Documents Documents { get; private set; }
        public byte[] SendDocument { get; set; }
        public TypKomunikacjiMF TypKomunikacjiMF { get; private set; }

        public EDeklaracjeWizardForm(Documents documents, TypKomunikacjiMF typKomunikacjiMF)
        {
            Documents = documents;
            TypKomunikacjiMF = typKomunikacjiMF;
            Text = "Wysyłka e-deklaracji";
            // Order matters: WizardForm shows the first added page on load, so SposobWysylki opens
            // the wizard.
            AddPage(new SposobWysylkiWizardPage());
            AddPage(new KwotaPrzychoduWizardPage());
            AddPage(new WyborCertyfikatuWizardPage());
            AddPage(new WysylaneDaneWizardPage());
            AddPage(new PodsumowanieWizardPage());
        }

        /// <summary>
        /// btnNext is protected in WizardForm, so pages relabel the shared Next button through this
        /// method.
        /// </summary>
        public void SetNextText(string text)
        {
            btnNext.Text = text;
        }
    }
}
