/*
 * Lets the user pick a certificate from the current user's personal store, signs the declaration
 * with it, and hands the result to the "WysylaneDane" page. When the page becomes active,
 * OnSetActive lists every certificate in a grid. On Next, the X509Certificate property maps the
 * selected row back to a store certificate by serial number. The master document's XML is then
 * signed as XAdES, and the signed bytes are stored on the wizard as SendDocument. The rendered
 * signed XML and the unsigned XML text are pushed onto the next page. The shared store field is
 * opened and closed within each call, so it is never left open between calls.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Generic.Tools;
using Generic.UI.Forms;
using Generic.UI.Tools;
using OBRODOR.Components.Cryptography;
using OBRODOR.Components.Cryptography.Xades;
using Pity.Documents;

namespace OBRODOR.EDeklaracje.Forms.Pages
{
    /// <summary>
    /// Wizard page named "WyborCertyfikatu". It moves back to "SposobWysylki" and forward to
    /// "WysylaneDane", and it stays put when no certificate is chosen.
    /// </summary>
    public class WyborCertyfikatuWizardPage : BaseWizardPage
    {
        /// <summary>
        /// One store object is used by both the property getter and OnSetActive, each of which
        /// opens it and closes it again before returning.
        /// </summary>
        private System.Security.Cryptography.X509Certificates.X509Store store =
            new System.Security.Cryptography.X509Certificates.X509Store(
                System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);

        /// <summary>
        /// Rebuilt on every read: it reopens the store and returns the first certificate whose
        /// serial number equals the hidden serial cell of the selected row. It returns null when no
        /// row is selected or no certificate matches.
        /// </summary>
        public System.Security.Cryptography.X509Certificates.X509Certificate2 X509Certificate
        {
            get
            {
                System.Security.Cryptography.X509Certificates.X509Certificate2 certyfikat = null;

                DataGridViewRow selectedRow = dgvCertyfikaty.SelectedRows.Count > 0 ? dgvCertyfikaty.SelectedRows[0] : null;
                if (selectedRow == null)
                    return null;

                // Column 5 is the hidden SerialNumber column filled in OnSetActive.
                string serial = selectedRow.Cells[5].Value.ToString();

                // OpenExistingOnly without ReadWrite opens the store read-only, and the open fails
                // if the store does not exist.
                store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.OpenExistingOnly);

                var enumerator = store.Certificates.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current.SerialNumber == serial)
                    {
                        certyfikat = enumerator.Current;
                        break;
                    }
                }

                store.Close();
                return certyfikat;
            }
        }

        DataGridView dgvCertyfikaty;
        Label label1;
        Label lblName;
        Label lblWystawca;

        private System.ComponentModel.IContainer components = null;

        public WyborCertyfikatuWizardPage()
        {
            InitializeComponent();
            this.Title = "Wybór certyfikatu kwalifikowanego";
            this.Description = "Wybierz certyfikat, którym chcesz podpisać e-deklarację";
        }

        /// <summary>
        /// "NoPageChange" keeps the wizard on this page. Any other string names the page to show
        /// next.
        /// </summary>
        protected override string OnWizardNext()
        {
            if (X509Certificate == null)
            {
                GenericDialogs.InformationMessageBox("Nie wybrano certyfikatu. Nie można kontynuować wysyłki e-deklaracji.");
                return "NoPageChange";
            }
            else
            {
                using (Progress progress = new Progress("Proszę czekać...\nTrwa podpisywanie e-deklaracji"))
                {

                    WysylaneDaneWizardPage wysylaneDane = (WysylaneDaneWizardPage)base.Wizard.GetWizardPage("WysylaneDane");
                    Documents documents = ((EDeklaracjeWizardForm)base.Wizard).Documents;

                    // ByteProvider fills this string from the master document's e-document.
                    string byte64 = "";
                    object edoc = documents.GetMasterDocument().GetEDocument();
                    ByteProvider.GetByte64(edoc, ref byte64);

                    // PreserveWhitespace keeps whitespace nodes, so the signed content matches the
                    // loaded text exactly.
                    XmlDocument xmlDocumentForSign = new XmlDocument { PreserveWhitespace = true };

                    // The first character of the returned string is dropped, and the rest is
                    // parsed as XML text.
                    byte64 = byte64.Substring(1);
                    xmlDocumentForSign.LoadXml(byte64);

                    XmlDocument xmlDocument = new XmlDocument();
                    XadesDocument xadesDocument = new XadesDocument(CryptType.EncryptRSALoadKey, EnvelopeType.Internal);

                    xadesDocument.SerialNumber = "XXXX-XXXX-XXXX-XXXX";
                    
                    // SignXades returns the bytes that the next page sends to the gateway. It also
                    // fills xmlDocument with the signed XML used for the preview.
                    byte[] sendDocument = xadesDocument.SignXades(xmlDocumentForSign, X509Certificate, ref xmlDocument);
                    ((EDeklaracjeWizardForm)base.Wizard).SendDocument = sendDocument;

                    wysylaneDane.DocumentText = XmlRenderer.GetRendererXml(xmlDocument);
                    // The unsigned XML text is what the next page's "save to file" menu writes.
                    wysylaneDane.XmlDocumentText = byte64;
                    System.Threading.Thread.Sleep(1000);
                }

                return "WysylaneDane";
            }
        }

        protected override string OnWizardBack()
        {
            return "SposobWysylki";
        }

        protected override bool OnSetActive()
        {
            // Only Back and Next are enabled on this page.
            base.Wizard.SetWizardButtons(Pity.Core.Wizard.Base.WizardButton.Back | Pity.Core.Wizard.Base.WizardButton.Next);

            store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.OpenExistingOnly);
            
            DataTable Certyfikaty = new DataTable("Certyfikaty");
            Certyfikaty.Columns.Add("Nazwa");
            Certyfikaty.Columns.Add("Wydany przez");
            Certyfikaty.Columns.Add("Data wystawienia");
            Certyfikaty.Columns.Add("Data wygaśnięcia");
            Certyfikaty.Columns.Add("SHA1");
            Certyfikaty.Columns.Add("SerialNumber");

            // The grid is bound through a view of the table. Rows added to the table below still
            // appear in it.
            DataView view = new DataView(Certyfikaty);

            var enumerator = store.Certificates.GetEnumerator();
            while (enumerator.MoveNext())
            {
                DataRow newRow = Certyfikaty.NewRow();
                newRow[0] = enumerator.Current.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, false);
                newRow[1] = enumerator.Current.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, true);
                newRow[2] = enumerator.Current.GetEffectiveDateString();
                newRow[3] = enumerator.Current.GetExpirationDateString();
                newRow[4] = enumerator.Current.GetCertHashString();
                // The serial number is kept so the X509Certificate getter can find the certificate
                // again.
                newRow[5] = enumerator.Current.SerialNumber;

                Certyfikaty.Rows.Add(newRow);
                                
            }
            dgvCertyfikaty.DataSource = view;
            // The four visible columns take 255 + 254 + 120 + 120 = 749 pixels of the 751-pixel
            // grid. Columns 4 (SHA1) and 5 (serial) are hidden but stay in the row data.
            dgvCertyfikaty.Columns[0].Width = 255;
            dgvCertyfikaty.Columns[1].Width = 254;
            dgvCertyfikaty.Columns[2].Width = 120;
            dgvCertyfikaty.Columns[3].Width = 120;
            dgvCertyfikaty.Columns[4].Visible = false;
            dgvCertyfikaty.Columns[5].Visible = false;

            store.Close();
            
            return base.OnSetActive();
        }

        /// <summary>
        /// Shows the name and issuer of the row the user enters in the labels under the grid.
        /// </summary>
        private void dgvCertyfikaty_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewRow row = dgvCertyfikaty.Rows[e.RowIndex];
            if (row == null)
            {
                lblName.Text = "Brak";
                lblWystawca.Text = "";
            }
            else
            {
                lblName.Text = row.Cells[0].Value.ToString();
                lblWystawca.Text = row.Cells[1].Value.ToString();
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

        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
            dgvCertyfikaty = new DataGridView();
            label1 = new Label();
            lblName = new Label();
            lblWystawca = new Label();
            ((ISupportInitialize)(dgvCertyfikaty)).BeginInit();
            SuspendLayout();
            // 
            // dgvCertyfikaty
            // 
            dgvCertyfikaty.AllowUserToAddRows = false;
            dgvCertyfikaty.AllowUserToDeleteRows = false;
            dgvCertyfikaty.AllowUserToResizeRows = false;
            dgvCertyfikaty.BackgroundColor = Color.FromArgb(255, 243, 233);
            dgvCertyfikaty.BorderStyle = BorderStyle.None;
            dgvCertyfikaty.ClipboardCopyMode = DataGridViewClipboardCopyMode.Disable;
            dgvCertyfikaty.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dgvCertyfikaty.Cursor = Cursors.Hand;
            dataGridViewCellStyle3.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = Color.FromArgb(255, 243, 233);
            dataGridViewCellStyle3.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 238);
            dataGridViewCellStyle3.ForeColor = SystemColors.ControlText;
            dataGridViewCellStyle3.SelectionBackColor = Color.FromArgb(225, 227, 132);
            dataGridViewCellStyle3.SelectionForeColor = Color.Black;
            dataGridViewCellStyle3.WrapMode = DataGridViewTriState.False;
            dgvCertyfikaty.DefaultCellStyle = dataGridViewCellStyle3;
            dgvCertyfikaty.EnableHeadersVisualStyles = false;
            dgvCertyfikaty.GridColor = Color.LightGray;
            dgvCertyfikaty.Location = new Point(3, 80);
            dgvCertyfikaty.MultiSelect = false;
            dgvCertyfikaty.Name = "dgvCertyfikaty";
            dgvCertyfikaty.ReadOnly = true;
            dgvCertyfikaty.RowHeadersVisible = false;
            dgvCertyfikaty.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvCertyfikaty.ShowRowErrors = false;
            dgvCertyfikaty.Size = new Size(751, 289);
            dgvCertyfikaty.TabIndex = 1;
            dgvCertyfikaty.RowEnter += new DataGridViewCellEventHandler(dgvCertyfikaty_RowEnter);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Georgia", 12F, FontStyle.Bold, GraphicsUnit.Point, 238);
            label1.Location = new Point(288, 382);
            label1.Name = "label1";
            label1.Size = new Size(168, 18);
            label1.TabIndex = 2;
            label1.Text = "Wybrany certyfikat";
            // 
            // lblName
            // 
            lblName.Font = new Font("Georgia", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblName.Location = new Point(3, 408);
            lblName.Name = "lblName";
            lblName.Size = new Size(751, 25);
            lblName.TabIndex = 3;
            lblName.Text = "Brak";
            lblName.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblWystawca
            // 
            lblWystawca.Font = new Font("Georgia", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblWystawca.Location = new Point(3, 433);
            lblWystawca.Name = "lblWystawca";
            lblWystawca.Size = new Size(751, 20);
            lblWystawca.TabIndex = 4;
            lblWystawca.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // WyborCertyfikatuWizardPage
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(lblWystawca);
            Controls.Add(lblName);
            Controls.Add(label1);
            Controls.Add(dgvCertyfikaty);
            Name = "WyborCertyfikatuWizardPage";
            Controls.SetChildIndex(dgvCertyfikaty, 0);
            Controls.SetChildIndex(label1, 0);
            Controls.SetChildIndex(panelTop, 0);
            Controls.SetChildIndex(lblName, 0);
            Controls.SetChildIndex(lblWystawca, 0);
            ((ISupportInitialize)(dgvCertyfikaty)).EndInit();
            ResumeLayout(false);
            PerformLayout();

        }
        #endregion
    }
}
