using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace mibeno
{
    /// <summary>
    /// Lets the user tick contacts from the address book file beside the program (one address a
    /// line). After OK, addressesJson holds the chosen addresses as a JSON array; it stays null
    /// when the dialog is cancelled.
    /// </summary>
    public partial class AddressBook : Form
    {
        public string addressesJson = null;

        public AddressBook()
        {
            InitializeComponent();
            string file = Path.Combine(Options.appPath, "addressbook.txt");
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    if (line.Trim().Length > 0)
                    {
                        contacts.Items.Add(line.Trim());
                    }
                }
            }
        }

        private void ok_Click(object sender, EventArgs e)
        {
            List<string> chosen = new List<string>();
            foreach (object contact in contacts.CheckedItems)
            {
                chosen.Add("\"" + ((string)contact).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
            }
            addressesJson = "[" + String.Join(",", chosen.ToArray()) + "]";
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
