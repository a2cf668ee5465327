/*
 * Collects a free-text address or place name and hands it back in a push pin that the caller reads
 * after the dialog closes. Done copies the text into the pin and into a static field shared by
 * every instance, so the next instance opens with that text already selected. The two Set-as items
 * flag the pin before taking the same Done path. Cancel closes without touching the pin or the
 * remembered text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PocketEarth
{
	/// <summary>
	/// Form to prompt for an address or business name or phone number.
	/// </summary>
	public class FormAddress : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox txtAddress;
		private System.Windows.Forms.Label lblInstructions;
		private System.Windows.Forms.Label lblInstructions2;
		private System.Windows.Forms.MenuItem menuDone;
		private System.Windows.Forms.MenuItem menuMenu;
		private System.Windows.Forms.MenuItem menuCancel;
		private System.Windows.Forms.MenuItem menuStartingLocation;
		private System.Windows.Forms.MenuItem menuDestination;
		private System.Windows.Forms.MainMenu mainMenu1;

		// form should pre-populate to the last thing submitted
		static string m_lastAddress;
		private System.Windows.Forms.MenuItem menuPaste;

		/// <summary>
		/// Read by the caller after an OK result; each form instance creates its own pin, so flags
		/// set here never carry over to a later search.
		/// </summary>
		public NumberedPushPin PushPin
		{
			get { return m_pushPin; }
		}
		private NumberedPushPin m_pushPin = new NumberedPushPin(0, null, Color.Orange, 0, 0, false);

		public FormAddress()
		{
			InitializeComponent();
			DpiHelper.AdjustAllControls(this);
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
			this.menuDone = new System.Windows.Forms.MenuItem();
			this.menuMenu = new System.Windows.Forms.MenuItem();
			this.menuStartingLocation = new System.Windows.Forms.MenuItem();
			this.menuDestination = new System.Windows.Forms.MenuItem();
			this.menuPaste = new System.Windows.Forms.MenuItem();
			this.menuCancel = new System.Windows.Forms.MenuItem();
			this.txtAddress = new System.Windows.Forms.TextBox();
			this.lblInstructions = new System.Windows.Forms.Label();
			this.lblInstructions2 = new System.Windows.Forms.Label();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuDone);
			this.mainMenu1.MenuItems.Add(this.menuMenu);
			// 
			// menuDone
			// 
			this.menuDone.Text = "Done";
			this.menuDone.Click += new System.EventHandler(this.menuDone_Click);
			// 
			// menuMenu
			// 
			this.menuMenu.MenuItems.Add(this.menuStartingLocation);
			this.menuMenu.MenuItems.Add(this.menuDestination);
			this.menuMenu.MenuItems.Add(this.menuPaste);
			this.menuMenu.MenuItems.Add(this.menuCancel);
			this.menuMenu.Text = "Menu";
			this.menuMenu.Popup += new System.EventHandler(this.menuMenu_Popup);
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
			// menuPaste
			// 
			this.menuPaste.Text = "Paste";
			this.menuPaste.Click += new System.EventHandler(this.menuPaste_Click);
			// 
			// menuCancel
			// 
			this.menuCancel.Text = "Cancel";
			this.menuCancel.Click += new System.EventHandler(this.menuCancel_Click);
			// 
			// txtAddress
			// 
			this.txtAddress.Location = new System.Drawing.Point(4, 56);
			this.txtAddress.Size = new System.Drawing.Size(169, 24);
			//
			// lblInstructions
			//
			this.lblInstructions.Location = new System.Drawing.Point(4, 9);
			this.lblInstructions.Size = new System.Drawing.Size(152, 22);
			this.lblInstructions.Text = "Enter an address, or";
			//
			// lblInstructions2
			//
			this.lblInstructions2.Location = new System.Drawing.Point(4, 31);
			this.lblInstructions2.Size = new System.Drawing.Size(152, 22);
			this.lblInstructions2.Text = "the name of a place:";
			// 
			// FormAddress
			// 
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.lblInstructions);
			this.Controls.Add(this.txtAddress);
			this.Controls.Add(this.lblInstructions2);
			this.Menu = this.mainMenu1;

			this.Text = "Find an Address or Place";
			this.Load += new System.EventHandler(this.FormAddress_Load);
		}

		private void menuDone_Click(object sender, System.EventArgs e) {
			// Chained assignment: the same text goes to the pin and to the shared remembered
			// value, then OK tells the caller to read PushPin.
			m_lastAddress = m_pushPin.Address = txtAddress.Text;
			this.DialogResult = DialogResult.OK;
			Close();
		}

		private void menuCancel_Click(object sender, System.EventArgs e) {
			this.DialogResult = DialogResult.Cancel;
			Close();
		}

		/// <summary>
		/// The flag is set before delegating, so the OK result from Done already carries it.
		/// </summary>
		private void menuStartingLocation_Click(object sender, System.EventArgs e) {
			m_pushPin.IsStartingLocation = true;
			menuDone_Click(sender, e);
		}

		private void menuDestination_Click(object sender, System.EventArgs e) {			
			m_pushPin.IsDestination = true;
			menuDone_Click(sender, e);
		}

		private void FormAddress_Load(object sender, System.EventArgs e) {			
			// Stretches the text box to the form width less a DPI-scaled margin.
			txtAddress.Width = Width - DpiHelper.Scale(8);
			// m_lastAddress is static, so we remember last address
			txtAddress.Text = m_lastAddress;
			txtAddress.Focus();
			// Selecting the remembered text lets new typing replace it outright.
			txtAddress.SelectAll();
		}

		private void menuPaste_Click(object sender, System.EventArgs e) {
			Utility.Paste();
		}

		private void menuMenu_Popup(object sender, System.EventArgs e) {
			// Re-checked on every popup, so Paste follows clipboard changes made since the form
			// opened.
			menuPaste.Enabled = Utility.IsClipboardTextAvailable();
		}
	}
}
