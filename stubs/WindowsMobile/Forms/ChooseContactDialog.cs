/*
 * Lists the stored contacts by FileAs; Select or a double-click closes with OK only once an entry
 * is chosen, and Cancel closes with Cancel.
 */
using System;
using System.Windows.Forms;
using Microsoft.WindowsMobile.PocketOutlook;

namespace Microsoft.WindowsMobile.Forms
{
	/// <summary>
	/// The phone's contact picker: the store's contacts by FileAs; Select answers OK.
	/// </summary>
	public class ChooseContactDialog : Form
	{
		private ListBox m_list = new ListBox();
		private Contact[] m_contacts;

		public ChooseContactDialog()
		{
			m_contacts = Contact.ReadAll();
			foreach (Contact contact in m_contacts)
			{
				m_list.Items.Add(contact.FileAs);
			}
			m_list.Dock = DockStyle.Fill;
			m_list.DoubleClick += new EventHandler(menuSelect_Click);
			Controls.Add(m_list);
			MainMenu menu = new MainMenu();
			MenuItem select = new MenuItem("Select");
			select.Click += new EventHandler(menuSelect_Click);
			MenuItem cancel = new MenuItem("Cancel");
			cancel.Click += new EventHandler(menuCancel_Click);
			menu.MenuItems.Add(select);
			menu.MenuItems.Add(cancel);
			Menu = menu;
			Text = "Contacts";
			ClientSize = new System.Drawing.Size(176, 180);
		}

		public Contact SelectedContact
		{
			get { return m_list.SelectedIndex < 0 ? null : m_contacts[m_list.SelectedIndex]; }
		}

		private void menuSelect_Click(object sender, EventArgs e)
		{
			if (m_list.SelectedIndex >= 0)
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void menuCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}
	}
}
