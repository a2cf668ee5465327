/*
 * Lets the user pick one pin from a list of search results and reports the choice through
 * DialogResult: OK maps the selected pin, Retry maps all of them and Cancel maps none. The combo
 * box is bound to the array passed in and shows each pin's Text. Its current selection is what
 * SearchResult returns and what every menu action works on. Set as Starting Location or
 * Destination flags the selected pin and then closes as OK. Call, Add to Contacts and Search for
 * More Info act on the selection without closing the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsMobile.PocketOutlook;
using Microsoft.WindowsMobile.Telephony;

namespace PocketEarth
{
	public class FormBusinessSearchResults : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MenuItem menuMapIt;
		private System.Windows.Forms.MenuItem menuCancel;
		private System.Windows.Forms.ComboBox comboBox;
		private System.Windows.Forms.Label lblAddressAndPhone;
		private System.Windows.Forms.MenuItem menuStartingLocation;
		private System.Windows.Forms.MenuItem menuDestination;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuSearchForMoreInfo;
		private System.Windows.Forms.MenuItem menuPhoneCall;
		private System.Windows.Forms.MenuItem menuAddToContacts;
		private System.Windows.Forms.MenuItem menuMapAll;
		private System.Windows.Forms.MainMenu mainMenu1;

		public FormBusinessSearchResults(NumberedPushPin[] searchResults) {
			InitializeComponent();
			DpiHelper.AdjustAllControls(this);
			// The caller's array is bound directly, so flags set through SearchResult change the
			// caller's own pins.
			comboBox.DataSource = searchResults;
			comboBox.DisplayMember = "Text";
		}

		public NumberedPushPin SearchResult
		{
			// Casts the bound item back to its pin; all menu handlers read the selection through
			// here.
			get { return (NumberedPushPin)comboBox.SelectedItem; }
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}
		private void InitializeComponent() {
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuMapIt = new System.Windows.Forms.MenuItem();
			this.menuCancel = new System.Windows.Forms.MenuItem();
			this.menuStartingLocation = new System.Windows.Forms.MenuItem();
			this.menuDestination = new System.Windows.Forms.MenuItem();
			this.menuSearchForMoreInfo = new System.Windows.Forms.MenuItem();
			this.menuPhoneCall = new System.Windows.Forms.MenuItem();
			this.menuAddToContacts = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.comboBox = new System.Windows.Forms.ComboBox();
			this.lblAddressAndPhone = new System.Windows.Forms.Label();
			this.menuMapAll = new System.Windows.Forms.MenuItem();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuMapIt);
			this.mainMenu1.MenuItems.Add(this.menuCancel);
			// 
			// menuMapIt
			// 
			this.menuMapIt.Text = "Map It";
			this.menuMapIt.Click += new System.EventHandler(this.menuMapIt_Click);
			// 
			// menuCancel
			// 
			this.menuCancel.MenuItems.Add(this.menuMapAll);
			this.menuCancel.MenuItems.Add(this.menuStartingLocation);
			this.menuCancel.MenuItems.Add(this.menuDestination);
			this.menuCancel.MenuItems.Add(this.menuSearchForMoreInfo);
			this.menuCancel.MenuItems.Add(this.menuPhoneCall);
			this.menuCancel.MenuItems.Add(this.menuAddToContacts);
			this.menuCancel.MenuItems.Add(this.menuItem3);
			this.menuCancel.Text = "Menu";
			this.menuCancel.Click += new System.EventHandler(this.menuCancel_Click);
			// 
			// menuStartingLocation
			// 
			this.menuStartingLocation.Text = "Set as Starting Location";
			this.menuStartingLocation.Click += new System.EventHandler(this.menuStartingLocation_Click);
			// 
			// menuDestination
			// 
			this.menuDestination.Text = "Set as Destination";
			this.menuDestination.Click += new System.EventHandler(this.menuDestination_Click);
			// 
			// menuSearchForMoreInfo
			// 
			this.menuSearchForMoreInfo.Text = "Search for More Info";
			this.menuSearchForMoreInfo.Click += new System.EventHandler(this.menuSearchForMoreInfo_Click);
			// 
			// menuPhoneCall
			// 
			this.menuPhoneCall.Text = "Call";
			this.menuPhoneCall.Click += new System.EventHandler(this.menuPhoneCall_Click);
			// 
			// menuAddToContacts
			// 
			this.menuAddToContacts.Text = "Add to Contacts";
			this.menuAddToContacts.Click += new System.EventHandler(this.menuAddToContacts_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Text = "Cancel";
			this.menuItem3.Click += new System.EventHandler(this.menuCancel_Click);
			// 
			// comboBox
			// 
			this.comboBox.Location = new System.Drawing.Point(4, 4);
			this.comboBox.Size = new System.Drawing.Size(168, 24);
			this.comboBox.SelectedIndexChanged += new System.EventHandler(this.comboBox_SelectedIndexChanged);
			// 
			// lblAddressAndPhone
			// 
			this.lblAddressAndPhone.Font = new Font("Segoe Condensed", 11f, FontStyle.Regular);
			this.lblAddressAndPhone.Location = new System.Drawing.Point(4, 35);
			this.lblAddressAndPhone.Size = new System.Drawing.Size(168, 111);
			// 
			// menuMapAll
			// 
			this.menuMapAll.Text = "Map All";
			this.menuMapAll.Click += new System.EventHandler(this.menuMapAll_Click);
			// 
			// FormBusinessSearchResults
			// 
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.lblAddressAndPhone);
			this.Controls.Add(this.comboBox);
			this.Menu = this.mainMenu1;

			this.Text = "Search Results";
			this.Load += new System.EventHandler(this.FormBusinessSearchResults_Load);
		}

		private void menuMapIt_Click(object sender, System.EventArgs e) {
			this.DialogResult = DialogResult.OK;
			Close();
		}

		private void menuCancel_Click(object sender, System.EventArgs e) {
			this.DialogResult = DialogResult.Cancel;
			Close();
		}

		private void comboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The label shows the address on one line and the phone on the next.
			lblAddressAndPhone.Text = SearchResult.Address + "\n" + SearchResult.Phone;
		}

		private void FormBusinessSearchResults_Load(object sender, System.EventArgs e)
		{
			int width = Width - DpiHelper.Scale(8);
			comboBox.Width = width;
			lblAddressAndPhone.Width = width;
			// Phone calls and new contacts are switched off when the OS major version is below 5.
			if (FormPocketEarth.OsVersion < 5) {
				menuPhoneCall.Enabled = false;
				menuAddToContacts.Enabled = false;
			}
		}

		private void menuStartingLocation_Click(object sender, System.EventArgs e) {
			SearchResult.IsStartingLocation = true;
			menuMapIt_Click(sender, e);
		}

		private void menuDestination_Click(object sender, System.EventArgs e) {
			SearchResult.IsDestination = true;
			menuMapIt_Click(sender, e);
		}

		private void menuPhoneCall_Click(object sender, System.EventArgs e)
		{
			Phone phn = new Phone();
			// Dials the selected result's phone string as stored.
			phn.Talk(this.SearchResult.Phone);
		}

		private void menuSearchForMoreInfo_Click(object sender, System.EventArgs e)
		{
			// The query matches the quoted business name or the quoted street part of the address.
			// For example, "12 Main St, Springfield, IL 62701" gives "12 Main St" as the second
			// term. Both terms are escaped before they go into the format.
			string format = "http://search.msn.com/results.aspx?q=%28%22{0}%22+OR+%22{1}%22%29";
			string name = Utility.EscapeUrl(SearchResult.Text);
			string add = Utility.EscapeUrl((SearchResult.Address.Split(','))[0]);
			string url = string.Format(format, name, add);
			FormPocketEarth.LaunchInternetExplorer(url);
		}

		// add the Business to Contacts in PIMM
		private void menuAddToContacts_Click(object sender, System.EventArgs e)
		{
			// Expects the address as "street, city, state zip". The text after the second comma
			// starts with a space, so the split gives an empty first element, then state and zip.
			// For example " IL 62701" splits into "", "IL" and "62701". The zip is stored only
			// when present. An address with no street, such as "Springfield, IL 62701", gets an
			// empty street in front, so its parts are still city, state and zip.
			using (OutlookSession session = new OutlookSession()) {
				Contact bus = new Contact();
				string[] fields = SearchResult.Address.Split(',');
				if (fields.Length == 2)
					fields = ("," + SearchResult.Address).Split(',');
				string[] stateZip = fields[2].Split(' ');

				bus.BusinessAddressStreet = fields[0];
				bus.BusinessAddressCity = fields[1].Trim();
				bus.BusinessAddressState = stateZip[1];
				if (stateZip.Length > 2) {
					bus.BusinessAddressPostalCode = stateZip[2];
				}

				bus.CompanyName = SearchResult.Text;
				bus.BusinessTelephoneNumber = SearchResult.Phone;
				session.Contacts.Items.Add(bus);
				bus.Update();
			}
			// Shown only after the contact has been saved and the session disposed.
			MessageBox.Show(SearchResult.Text + " has been added to Contacts.", 
				"Virtual Earth Mobile");
		}

		private void menuMapAll_Click(object sender, System.EventArgs e)
		{
			// show all of the links
			this.DialogResult = DialogResult.Retry;
			Close();
		}
	}
}
