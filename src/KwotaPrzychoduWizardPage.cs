/*
 * On Next, checks the typed income amount and then builds the document to send. The declaration is
 * serialized to text and re-parsed into a copy, and a podp:DaneAutoryzujace element is appended
 * holding NIP, ImiePierwsze, Nazwisko and DataUrodzenia copied from the declaration, plus the
 * amount. The copy's UTF-8 bytes become the wizard's SendDocument, and WysylaneDane gets an HTML
 * view of the copy and the text from before the append.
 */
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Generic.Tools;
using Generic.UI.Forms;
using Generic.UI.Tools;
using Pity.Core.Business;
using Pity.Core.Wizard.Base;

namespace OBRODOR.EDeklaracje.Forms.Pages
{
    /// <summary>
    /// Authorization data instead of a signature: OnWizardNext appends DaneAutoryzujace with last
    /// year's income amount to the declaration, which then goes out unsigned.
    /// </summary>
    public class KwotaPrzychoduWizardPage : BaseWizardPage
    {
        private const string PodpisNamespace = "http://e-deklaracje.mf.gov.pl/Repozytorium/Definicje/Podpis/";
        private TextBox txtKwota = new TextBox { Name = "txtKwota", Location = new Point(40, 130), Width = 200 };

        public KwotaPrzychoduWizardPage()
        {
            Name = "KwotaPrzychoduWizardPage";
            Title = "Dane autoryzujące";
            Description = "Podaj kwotę przychodu z zeznania za poprzedni rok";
            Controls.Add(new Label { Text = "Kwota przychodu:", Location = new Point(40, 105), AutoSize = true });
            Controls.Add(txtKwota);
        }

        protected override string OnWizardNext()
        {
            decimal kwota;
            // TryParse uses the current culture; an empty or non-numeric entry shows a message and
            // keeps this page.
            if (!decimal.TryParse(txtKwota.Text, out kwota))
            {
                GenericDialogs.InformationMessageBox("Podaj kwotę przychodu. Nie można kontynuować wysyłki e-deklaracji.");
                return "NoPageChange";
            }
            EDeklaracjeWizardForm wizard = (EDeklaracjeWizardForm)Wizard;
            string byte64 = "";
            ByteProvider.GetByte64(((IEMasterDocument)wizard.Documents.GetMasterDocument()).GetEDocument(), ref byte64);
            // GetString keeps the byte order mark as a leading U+FEFF character, and Substring(1)
            // drops it before LoadXml.
            byte64 = byte64.Substring(1);
            XmlDocument xmlDocument = new XmlDocument { PreserveWhitespace = true };
            xmlDocument.LoadXml(byte64);

            // Appended as the root's last child, under prefix podp in the signature namespace.
            XmlNode dane = xmlDocument.DocumentElement.AppendChild(xmlDocument.CreateElement("podp", "DaneAutoryzujace", PodpisNamespace));
            // Each value except Kwota is the text of the first element anywhere in the declaration
            // with that local name, whatever its namespace. Kwota uses the invariant culture:
            // typing 52000 gives "52000", and typing 1,5 under a Polish culture gives "1.5".
            foreach (string name in new[] { "NIP", "ImiePierwsze", "Nazwisko", "DataUrodzenia", "Kwota" })
                dane.AppendChild(xmlDocument.CreateElement("podp", name, PodpisNamespace)).InnerText = name == "Kwota"
                    ? kwota.ToString(CultureInfo.InvariantCulture)
                    : xmlDocument.SelectSingleNode("//*[local-name()='" + name + "']").InnerText;

            wizard.SendDocument = Encoding.UTF8.GetBytes(xmlDocument.OuterXml);
            WysylaneDaneWizardPage wysylaneDane = (WysylaneDaneWizardPage)wizard.GetWizardPage("WysylaneDane");
            wysylaneDane.DocumentText = XmlRenderer.GetRendererXml(xmlDocument);
            // XmlDocumentText receives byte64, the declaration without DaneAutoryzujace.
            wysylaneDane.XmlDocumentText = byte64;
            return "WysylaneDane";
        }

        /// <summary>
        /// Back always returns to the first page, where the authentication kind is chosen.
        /// </summary>
        protected override string OnWizardBack()
        {
            return "SposobWysylki";
        }

        protected override bool OnSetActive()
        {
            Wizard.SetWizardButtons(WizardButton.Back | WizardButton.Next);
            return base.OnSetActive();
        }
    }
}
