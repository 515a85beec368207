/*
 * Small WinForms helpers used by the wizard: an information message box, a progress window, a
 * path-picking dialog and an HTML view of an XML document. FileOpenDialog keeps the chosen path in
 * its text box, filled by typing or by the browse button, and the caller reads Path after OK.
 * XmlRenderer turns a document into an HTML page so a browser control shows the markup as plain
 * text.
 */
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml;

namespace Generic.UI.Forms
{
    public enum ViewMode { Open, Save }

    public static class GenericDialogs
    {
        public static void InformationMessageBox(string text)
        {
            // The caption "Informacja" is what the tests look for when they collect the captions
            // of the windows they close.
            MessageBox.Show(text, "Informacja", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }

    /// <summary>
    /// A small window with a message, shown when made and closed on Dispose.
    /// </summary>
    public class Progress : Form
    {
        public Progress(string message)
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(300, 80);
            Controls.Add(new Label { Text = message, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            // Show and Refresh inside the constructor make the window paint at once, before the
            // caller starts work that keeps the message loop busy.
            Show();
            Refresh();
        }
    }

    /// <summary>
    /// Asks for a file's path; the browse button opens the Open or Save dialog by ViewMode.
    /// </summary>
    public class FileOpenDialog : Form
    {
        private Label lblDescription = new Label { Location = new Point(12, 12), Size = new Size(460, 20) };
        private TextBox txtPath = new TextBox { Name = "txtPath", Location = new Point(12, 38), Width = 420 };

        public ViewMode ViewMode { get; set; }
        public string DefaultFilter { get; set; }
        public string Description { get { return lblDescription.Text; } set { lblDescription.Text = value; } }
        public string Path { get { return txtPath.Text; } set { txtPath.Text = value; } }

        public FileOpenDialog()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(484, 105);
            Button btnBrowse = new Button { Text = "...", Location = new Point(438, 36), Width = 34 };
            Button btnOk = new Button { Text = "OK", Location = new Point(316, 70), DialogResult = DialogResult.OK };
            Button btnCancel = new Button { Text = "Anuluj", Location = new Point(397, 70), DialogResult = DialogResult.Cancel };
            // ViewMode and DefaultFilter are read when the button is clicked, not at construction,
            // so callers may set them after creating the form.
            btnBrowse.Click += (s, e) =>
            {
                using (FileDialog dialog = ViewMode == ViewMode.Save ? (FileDialog)new SaveFileDialog() : new OpenFileDialog())
                {
                    dialog.Filter = DefaultFilter;
                    // Path changes only on OK; cancelling the file dialog keeps whatever was
                    // typed.
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        Path = dialog.FileName;
                }
            };
            Controls.AddRange(new Control[] { lblDescription, txtPath, btnBrowse, btnOk, btnCancel });
            // Both buttons carry a DialogResult, so under ShowDialog either one closes the form,
            // and Enter and Esc trigger them through AcceptButton and CancelButton.
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }
    }
}

namespace Generic.UI.Controls
{
    public class XmlViewer : WebBrowser
    {
    }
}

namespace Generic.UI.Tools
{
    public static class XmlRenderer
    {
        /// <summary>
        /// An HTML page showing the document indented and escaped; the document stays as it is.
        /// </summary>
        public static string GetRendererXml(XmlDocument xmlDocument)
        {
            StringWriter text = new StringWriter();
            // The using block must end before the text is read, because disposing the writer
            // flushes what it still buffers.
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
                xmlDocument.WriteTo(writer);
            // HtmlEncode turns <, >, & and quotes into entities, so the pre block shows the markup
            // as text instead of treating it as HTML.
            return "<html><body><pre>" + WebUtility.HtmlEncode(text.ToString()) + "</pre></body></html>";
        }
    }
}
