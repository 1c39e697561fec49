using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace mibeno
{
    /// <summary>
    /// Shows one of the documents: privacy policy, terms of use or payment terms.
    /// </summary>
    public partial class TermsDialog : Form
    {
        public TermsDialog(TermType termType)
        {
            InitializeComponent();
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("mibeno.terms." + termType + ".txt");
            StreamReader reader = new StreamReader(stream);
            text.Text = reader.ReadToEnd().Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
            reader.Dispose();
            Text = text.Lines[0];
        }
    }
}
