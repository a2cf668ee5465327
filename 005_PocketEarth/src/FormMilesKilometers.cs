/*
 * Lets the user choose miles or kilometers for the driving directions. On load, the current
 * setting from Directions.GetDesiredUnits selects the list item; Done writes the chosen text to
 * the "Units" registry value and closes, while Cancel closes without writing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PocketEarth
{
	/// <summary>
	/// Chooses the units of the driving directions: "Miles", or "Kilometers".
	/// </summary>
	public class FormMilesKilometers : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblUnits;
		private System.Windows.Forms.ComboBox cmbUnits;
		private System.Windows.Forms.MenuItem menuDone;
		private System.Windows.Forms.MenuItem menuCancel;
		private System.Windows.Forms.MainMenu mainMenu1;

		public FormMilesKilometers()
		{
			InitializeComponent();
			DpiHelper.AdjustAllControls(this);
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose(disposing);
		}

		#region " Windows Form Designer generated code "

		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuDone = new System.Windows.Forms.MenuItem();
			this.menuCancel = new System.Windows.Forms.MenuItem();
			this.lblUnits = new System.Windows.Forms.Label();
			this.cmbUnits = new System.Windows.Forms.ComboBox();
			this.mainMenu1.MenuItems.Add(this.menuDone);
			this.mainMenu1.MenuItems.Add(this.menuCancel);
			this.menuDone.Text = "Done";
			this.menuDone.Click += new System.EventHandler(this.menuDone_Click);
			this.menuCancel.Text = "Cancel";
			this.menuCancel.Click += new System.EventHandler(this.menuCancel_Click);
			this.lblUnits.Location = new System.Drawing.Point(4, 4);
			this.lblUnits.Size = new System.Drawing.Size(169, 22);
			this.lblUnits.Text = "Show distances in:";
			// The stored value is the item's text; only "Miles" gives miles.
			this.cmbUnits.Items.Add("Miles");
			this.cmbUnits.Items.Add("Kilometers");
			this.cmbUnits.Location = new System.Drawing.Point(4, 23);
			this.cmbUnits.Size = new System.Drawing.Size(169, 24);
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.lblUnits);
			this.Controls.Add(this.cmbUnits);
			this.Menu = this.mainMenu1;
			this.Text = "Miles/ Kilometers";
			this.Load += new System.EventHandler(this.FormMilesKilometers_Load);
		}

		#endregion

		private void FormMilesKilometers_Load(object sender, System.EventArgs e)
		{
			// Any value other than "Miles" selects Kilometers, index 1.
			cmbUnits.SelectedIndex = (Directions.GetDesiredUnits() == "Miles" ? 0 : 1);
		}

		private void menuDone_Click(object sender, System.EventArgs e)
		{
			IntPtr regKey = FormPocketEarth.OpenRegistryKey();
			// Written only on Done, so cancelling keeps the old setting.
			Registry.SetValue(regKey, "Units", (string)cmbUnits.SelectedItem);
			Registry.CloseKey(regKey);

			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void menuCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}
	}
}
