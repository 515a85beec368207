/*
 * Exercises the wizard end to end through its real controls. Each test gets a fresh wizard on
 * deklaracja.xml, clicks buttons by control name, and checks the visible page, the bytes in
 * SendDocument and the texts on later pages. Answering runs a click while a timer closes or fills
 * in the modal windows it opens, so message boxes and dialogs don't block. Tests run one at a time
 * because they share Application.OpenForms and the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Generic.UI.Forms;
using OBRODOR.EDeklaracje.Forms;
using OBRODOR.EDeklaracje.Forms.Pages;
using OBRODOR.EDeklaracje.Service;
using Pity.Documents;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EDeklaracje.Tests
{
    /// <summary>
    /// Drives the wizard on the sample declaration; stubs/run.sh starts the stand-in gateway and
    /// puts a throwaway certificate in a private store.
    /// </summary>
    public class WizardTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so every test starts on a new, shown wizard using
        /// Testowa.
        /// </summary>
        private EDeklaracjeWizardForm form = Open(TypKomunikacjiMF.Testowa);

        public void Dispose() { form.Dispose(); }

        private static EDeklaracjeWizardForm Open(TypKomunikacjiMF typKomunikacjiMF)
        {
            EDeklaracjeWizardForm wizard = new EDeklaracjeWizardForm(new Documents(new EMasterDocument("deklaracja.xml")), typKomunikacjiMF);
            wizard.Show();
            return wizard;
        }

        /// <summary>
        /// Searches nested controls too and takes the first match; an unknown name throws.
        /// </summary>
        private Control Find(string name) { return form.Controls.Find(name, true)[0]; }
        private void Click(params string[] buttons) { foreach (string button in buttons) ((Button)Find(button)).PerformClick(); }
        /// <summary>
        /// Single also asserts that exactly one page is visible.
        /// </summary>
        private string Current { get { return form.Controls.OfType<BaseWizardPage>().Single(p => p.Visible).Name; } }
        private WysylaneDaneWizardPage WysylaneDane { get { return (WysylaneDaneWizardPage)form.GetWizardPage("WysylaneDane"); } }

        private void ToKwotaPrzychodu(string kwota)
        {
            ((RadioButton)Find("rbDaneAutoryzujace")).Checked = true;
            // After choosing authorization data, Next leads from SposobWysylki to KwotaPrzychodu.
            Click("btnNext");
            Find("txtKwota").Text = kwota;
        }

        /// <summary>
        /// Runs the action and answers the windows it opens that match (by default the modal
        /// ones, closed); returns their captions.
        /// </summary>
        private static List<string> Answering(Action action, Action<Form> answer = null, Func<Form, bool> match = null)
        {
            List<string> captions = new List<string>();
            // A Windows Forms timer ticks on the UI thread, inside the message loop a modal window
            // runs during action, so it can reach windows that would otherwise block the test.
            using (Timer timer = new Timer { Interval = 200, Enabled = true })
            {
                timer.Tick += (s, e) =>
                {
                    // ToList copies the matches first, since closing a form changes OpenForms
                    // during the loop.
                    foreach (Form opened in Application.OpenForms.Cast<Form>().Where(match ?? (f => f.Modal)).ToList())
                    {
                        captions.Add(opened.Text);
                        (answer ?? (f => f.Close()))(opened);
                    }
                };
                action();
            }
            return captions;
        }

        [Fact]
        public void Start_OpensDeclarationOnSposobWysylki()
        {
            string started = null;
            // Runs Main through the entry point. Application.Run returns only after the timer
            // finds the new wizard, records its page and gateway kind, and closes it.
            Answering(() => typeof(EDeklaracjeWizardForm).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "deklaracja.xml" } }),
                f => { form = (EDeklaracjeWizardForm)f; started = Current + " " + form.TypKomunikacjiMF; f.Close(); },
                f => f is EDeklaracjeWizardForm && f != form);
            // Testowa comes from the TypKomunikacjiMF setting that Main parses.
            Assert.Equal("SposobWysylkiWizardPage Testowa", started);
        }

        [Fact]
        public void CertificateList_ShowsStoreCertificateAndEnteredRow()
        {
            Click("btnNext");
            Assert.Equal("Jan Kowalski", ((DataGridView)Find("dgvCertyfikaty")).Rows[0].Cells[0].Value);
            Assert.Equal("Jan Kowalski", Find("lblName").Text);
        }

        [Fact]
        public void Sign_SendDocumentVerifiesUntilChanged()
        {
            Click("btnNext", "btnNext");
            Assert.Equal("WysylaneDaneWizardPage", Current);
            Assert.True(Verify(doc => { }));
            // Changing declaration content breaks the whole-document reference, and changing
            // SigningTime breaks the SignedProperties reference.
            Assert.False(Verify(doc => doc.SelectSingleNode("//P_86").InnerText = "1"));
            Assert.False(Verify(doc => doc.GetElementsByTagName("SigningTime", "http://uri.etsi.org/01903/v1.3.2#")[0].InnerText = "2000-01-01T00:00:00"));
            Assert.DoesNotContain("Signature", WysylaneDane.XmlDocumentText);
        }

        private bool Verify(Action<XmlDocument> change)
        {
            XmlDocument signed = new XmlDocument { PreserveWhitespace = true };
            signed.LoadXml(Encoding.UTF8.GetString(form.SendDocument));
            change(signed);
            SignedXml signedXml = new SignedXml(signed);
            signedXml.LoadXml((XmlElement)signed.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            Assert.Equal(2, signedXml.SignedInfo.References.Count);
            // Passing true checks only the signature value against the certificate's key, without
            // validating the certificate itself.
            return signedXml.CheckSignature(((WyborCertyfikatuWizardPage)form.GetWizardPage("WyborCertyfikatu")).X509Certificate, true);
        }

        [Fact]
        public void Sign_WithoutSelectedCertificate_ShowsMessageAndStays()
        {
            Click("btnNext");
            ((DataGridView)Find("dgvCertyfikaty")).ClearSelection();
            // With no row selected, Next opens exactly one modal message and the page stays.
            Assert.Single(Answering(() => Click("btnNext")));
            Assert.Equal("WyborCertyfikatuWizardPage", Current);
        }

        [Fact]
        public void AuthorizationData_SentUnsignedReachesUpoOfSendDocument()
        {
            ToKwotaPrzychodu("52000");
            Click("btnNext");
            XmlDocument sent = new XmlDocument();
            sent.LoadXml(Encoding.UTF8.GetString(form.SendDocument));
            XmlNode dane = sent.DocumentElement.LastChild;
            Assert.Equal("DaneAutoryzujace", dane.LocalName);
            // The values follow the append order: NIP, ImiePierwsze, Nazwisko, DataUrodzenia, then
            // the amount.
            Assert.Equal("1234563218 JAN KOWALSKI 1980-01-01 52000", string.Join(" ", dane.ChildNodes.Cast<XmlNode>().Select(n => n.InnerText)));
            Click("btnNext");
            Assert.Equal("PodsumowanieWizardPage", Current);
            // The UPO text must contain the Base64 SHA-256 of SendDocument, tying it to the exact
            // bytes sent.
            Assert.Contains(Convert.ToBase64String(SHA256.Create().ComputeHash(form.SendDocument)), Find("txtUpo").Text);
        }

        [Fact]
        public void AuthorizationData_WithoutAmount_ShowsMessageAndStays()
        {
            ToKwotaPrzychodu("");
            Assert.Single(Answering(() => Click("btnNext")));
            Assert.Equal("KwotaPrzychoduWizardPage", Current);
        }

        [Fact]
        public void Send_SignedReachesPodsumowanieWithUpo()
        {
            // Three Nexts go from SposobWysylki through WyborCertyfikatu and WysylaneDane to
            // Podsumowanie.
            Click("btnNext", "btnNext", "btnNext");
            Assert.Equal("PodsumowanieWizardPage", Current);
            Assert.Equal(200, WysylaneDane.UPO.status);
            Assert.Contains("<NumerReferencyjny>" + WysylaneDane.RefId + "<", Find("txtUpo").Text);
        }

        [Fact]
        public void Send_GatewayNotAnswering_ShowsMessageAndStays()
        {
            form.Dispose();
            // The same signed flow with the Produkcyjna address must end in one message and leave
            // the wizard on WysylaneDane.
            form = Open(TypKomunikacjiMF.Produkcyjna);
            Click("btnNext", "btnNext");
            Assert.Single(Answering(() => Click("btnNext")));
            Assert.Equal("WysylaneDaneWizardPage", Current);
        }

        [Fact]
        public void Save_WritesUnsignedTextAsUtf8WithBom()
        {
            Click("btnNext", "btnNext");
            string path = Path.GetTempFileName();
            // The answer fills FileOpenDialog and sets its DialogResult, which ends its modal
            // loop. The following Informacja box is just closed, and the captions come back in
            // opening order.
            Assert.Equal(new[] { "Wskaż plik...", "Informacja" }, Answering(() => Find("xmlViewer").ContextMenuStrip.Items[0].PerformClick(), f =>
            {
                if (f is FileOpenDialog dialog) { dialog.Path = path; dialog.DialogResult = DialogResult.OK; }
                else f.Close();
            }));
            // The file must be the UTF-8 preamble followed by exactly the unsigned text.
            Assert.Equal(Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(WysylaneDane.XmlDocumentText)), File.ReadAllBytes(path));
        }

        [Fact]
        public void Back_ReturnsToThePageThatMadeTheDocument()
        {
            Click("btnNext", "btnNext", "btnBack");
            Assert.Equal("WyborCertyfikatuWizardPage", Current);
            // Returning to WyborCertyfikatu restores the Next label and keeps one certificate row,
            // not one more per visit.
            Assert.Equal("&Dalej >", Find("btnNext").Text);
            Assert.Single(((DataGridView)Find("dgvCertyfikaty")).Rows);
            Click("btnBack");
            ToKwotaPrzychodu("1");
            // From WysylaneDane, Back returns to the page that built the document, here
            // KwotaPrzychodu.
            Click("btnNext", "btnBack");
            Assert.Equal("KwotaPrzychoduWizardPage", Current);
            Click("btnBack");
            Assert.Equal("SposobWysylkiWizardPage", Current);
        }
    }
}
