/*
 * Shows the signed declaration, sends it to the e-declaration gateway, and fetches the UPO
 * receipt. The preceding page sets DocumentText and XmlDocumentText. On Next, the bytes held in
 * the wizard's SendDocument are sent either unsigned or signed, depending on the authentication
 * type chosen on the "SposobWysylki" page. The returned refId is then used to poll for the UPO.
 * RefId and UPO are left on this page for later pages to read. The context menu saves the unsigned
 * XML text to a file.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Generic.UI.Controls;
using Generic.UI.Forms;
using Generic.UI.Tools;
using OBRODOR.EDeklaracje.Service;

namespace OBRODOR.EDeklaracje.Forms.Pages
{
    public class WysylaneDaneWizardPage : BaseWizardPage
    {
        /// <summary>
        /// Last UPO response received. Its status may still be 301–303 when the wizard moves on.
        /// </summary>
        public requestUPOResponse UPO { get; set; }
        /// <summary>
        /// Reference id returned by the gateway for the sent document, used to request the UPO.
        /// </summary>
        public string RefId { get; set; }
        public string XmlDocumentText { get; set; }
        /// <summary>
        /// Setting this renders the given HTML in the viewer. Reading it gives an empty string.
        /// </summary>
        public string DocumentText
        {
            get 
            {
                return "";
            }
            set
            {
                xmlViewer.AllowNavigation = true;
                xmlViewer.DocumentText = value;
            }
        }

        private System.ComponentModel.IContainer components = null;

        public WysylaneDaneWizardPage()
        {
            InitializeComponent();
            this.Title = "Dane wysyłane do bramki e-deklaracji";
            this.Description = "Twoja deklaracja zapisana w formacie xml";
        }

        /// <summary>
        /// Relabels the wizard's Next button as the send action while this page is shown.
        /// </summary>
        protected override bool OnSetActive()
        {
            ((EDeklaracjeWizardForm)base.Wizard).SetNextText("&Wyślij >");
            return base.OnSetActive();
        }

        /// <summary>
        /// Sending happens in two phases, each under its own progress window. A failed send keeps
        /// the user on this page. Once the send succeeds, the UPO is requested and the wizard goes
        /// to "Podsumowanie".
        /// </summary>
        protected override string OnWizardNext()
        {
            SposobWysylkiWizardPage sposobWysylki = ((SposobWysylkiWizardPage)base.Wizard.GetWizardPage("SposobWysylki"));

            GateServiceHelper gateService = new GateServiceHelper(((EDeklaracjeWizardForm)base.Wizard).TypKomunikacjiMF);
            using (Progress progress = new Progress("Proszę czekać...\nTrwa wysyłanie e-deklaracji"))
            {
                try
                {
                    // With the national taxpayer authentication type, the document goes through
                    // sendUnsignDocument. Every other type uses sendDocument, the path for
                    // documents signed on the certificate page.
                    if (sposobWysylki.RodzajAutentykacji == RodzajAutentykacjiMF.OgolnokrajowaSystemUwierzytelnieniaPodatnika)
                    {
                        sendUnsignDocument send = new sendUnsignDocument();
                        send.document = ((EDeklaracjeWizardForm)base.Wizard).SendDocument;
                        var result = gateService.GateService.sendUnsignDocument(send);
                        RefId = result.refId;
                    }
                    else
                    {
                        sendDocument send = new sendDocument();
                        send.document = ((EDeklaracjeWizardForm)base.Wizard).SendDocument;
                        var result = gateService.GateService.sendDocument(send);
                        RefId = result.refId;
                    }
                }
                catch
                {
                    // The progress window is closed before the message box is shown. Any exception
                    // from either send call ends up here and keeps the user on the page.
                    progress.Dispose();
                    GenericDialogs.InformationMessageBox("Bramka E-deklaracji w tym momencie nie odpowiada. Ponów próbę wysyłki za chwilę.");
                    return "NoPageChange";
                }

                // After a successful send, the code waits 5 s before the first UPO request.
                System.Threading.Thread.Sleep(5000);
            }

            using (new Progress("Proszę czekać...\nTrwa pobieranie UPO"))
            {
                try
                {
                    UPO = gateService.GateService.requestUPO(new requestUPO { refId = RefId });
                    int i = 0;
                    // Statuses 301–303 are re-requested at most three more times, 2 s apart,
                    // so there are up to 4 requests in about 6 s. Whatever status comes last,
                    // the wizard moves on.
                    while ((UPO.status == 301 || UPO.status == 302 || UPO.status == 303) && i<3)
                    {
                        System.Threading.Thread.Sleep(2000);
                        UPO = gateService.GateService.requestUPO(new requestUPO { refId = RefId });
                        i++;
                    }
                }
                catch(Exception ex)
                {
                    throw ex;
                }
            }

            return "Podsumowanie";
        }

        /// <summary>
        /// Restores the default Next label changed in OnSetActive. It then returns to the page that
        /// came before this one for the same authentication type.
        /// </summary>
        protected override string OnWizardBack()
        {
            ((EDeklaracjeWizardForm)base.Wizard).SetNextText("&Dalej >");

            SposobWysylkiWizardPage sposobWysylki = ((SposobWysylkiWizardPage)base.Wizard.GetWizardPage("SposobWysylki"));

            if(sposobWysylki.RodzajAutentykacji == RodzajAutentykacjiMF.OgolnokrajowaSystemUwierzytelnieniaPodatnika)
                return "KwotaPrzychodu";
            else
                return "WyborCertyfikatu";
        }

        /// <summary>
        /// Writes XmlDocumentText, the unsigned XML, to the chosen path as UTF-8. An existing file
        /// is overwritten, because FileMode.Create truncates it.
        /// </summary>
        private void zapiszDaneDoPlikuToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (FileOpenDialog dialog = new FileOpenDialog { ViewMode = ViewMode.Save, Text = "Wskaż plik...", Description = "Wskaż plik, w którym ma zostać zapisana E-Deklaracja:", DefaultFilter = "Pliki edec (*.edec)|*.edec" })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    using (FileStream fs = new FileStream(dialog.Path, FileMode.Create, FileAccess.ReadWrite))
                    {
                        using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                        {
                            sw.Write(this.XmlDocumentText);
                            GenericDialogs.InformationMessageBox("Zapisano poprawnie");
                        }
                    }
                }
            }
        }

        #region Code generated
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private XmlViewer xmlViewer;
        private ContextMenuStrip contextMenuStrip;
        private ToolStripMenuItem zapiszDaneDoPlikuToolStripMenuItem;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            contextMenuStrip = new ContextMenuStrip(components);
            zapiszDaneDoPlikuToolStripMenuItem = new ToolStripMenuItem();
            xmlViewer = new XmlViewer();
            contextMenuStrip.SuspendLayout();
            SuspendLayout();
            // 
            // contextMenuStrip
            // 
            contextMenuStrip.Items.AddRange(new ToolStripItem[] { zapiszDaneDoPlikuToolStripMenuItem });
            contextMenuStrip.Name = "contextMenuStrip";
            contextMenuStrip.Size = new Size(231, 26);
            // 
            // zapiszDaneDoPlikuToolStripMenuItem
            // 
            zapiszDaneDoPlikuToolStripMenuItem.Name = "zapiszDaneDoPlikuToolStripMenuItem";
            zapiszDaneDoPlikuToolStripMenuItem.Size = new Size(230, 22);
            zapiszDaneDoPlikuToolStripMenuItem.Text = "Zapisz E-Deklarację do pliku...";
            zapiszDaneDoPlikuToolStripMenuItem.Click += new EventHandler(zapiszDaneDoPlikuToolStripMenuItem_Click);
            //
            // xmlViewer
            //
            this.xmlViewer.AllowNavigation = false;
            this.xmlViewer.AllowWebBrowserDrop = false;
            this.xmlViewer.ContextMenuStrip = contextMenuStrip;
            this.xmlViewer.IsWebBrowserContextMenuEnabled = false;
            this.xmlViewer.Location = new System.Drawing.Point(0, 74);
            this.xmlViewer.MinimumSize = new System.Drawing.Size(20, 20);
            this.xmlViewer.Name = "xmlViewer";
            this.xmlViewer.Size = new System.Drawing.Size(758, 389);
            this.xmlViewer.TabIndex = 1;
            this.xmlViewer.WebBrowserShortcutsEnabled = false;
            //
            // WysylaneDaneWizardPage
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.xmlViewer);
            this.Name = "WysylaneDaneWizardPage";
            this.Controls.SetChildIndex(this.panelTop, 0);
            this.Controls.SetChildIndex(this.xmlViewer, 0);
            contextMenuStrip.ResumeLayout(false);
            ResumeLayout(false);
        }
        #endregion
    }
}
