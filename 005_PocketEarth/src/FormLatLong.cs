/*
 * A modal dialog that edits one latitude and one longitude as free text. The caller can preset the
 * values through the Latitude and Longitude properties, show the form, and read them back after
 * Done sets DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PocketEarth
{
	public class FormLatLong : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelLatitude;
		private System.Windows.Forms.TextBox txtLatitude;
		private System.Windows.Forms.MenuItem menuDone;
        private System.Windows.Forms.TextBox txtLongitude;
        private System.Windows.Forms.Label labelLongitude;
		private System.Windows.Forms.MenuItem menuCancel;
		private System.Windows.Forms.MainMenu mainMenu1;

		public FormLatLong()
		{
			InitializeComponent();
			DpiHelper.AdjustAllControls(this);
		}

		public double Latitude
		{
			get
			{
				// Parses the text on every read using the current culture. Empty or non-numeric
				// text throws FormatException.
				return System.Convert.ToDouble(txtLatitude.Text);
			}
			set
			{
				txtLatitude.Text = value.ToString();
			}
		}

		public double Longitude
		{
			get
			{
				return System.Convert.ToDouble(txtLongitude.Text);
			}
			set
			{
				txtLongitude.Text = value.ToString();
			}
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
			this.labelLatitude = new System.Windows.Forms.Label();
			this.txtLatitude = new System.Windows.Forms.TextBox();
			this.txtLongitude = new System.Windows.Forms.TextBox();
			this.labelLongitude = new System.Windows.Forms.Label();
			this.menuCancel = new System.Windows.Forms.MenuItem();
			this.mainMenu1.MenuItems.Add(this.menuDone);
			this.mainMenu1.MenuItems.Add(this.menuCancel);
			this.menuDone.Text = "Done";
			this.menuDone.Click += new System.EventHandler(this.menuDone_Click);
			this.labelLatitude.Location = new System.Drawing.Point(3, 9);
			this.labelLatitude.Size = new System.Drawing.Size(152, 22);
			this.labelLatitude.Text = "Latitude";
			this.txtLatitude.Location = new System.Drawing.Point(3, 34);
			this.txtLatitude.Size = new System.Drawing.Size(152, 24);

			this.txtLongitude.Location = new System.Drawing.Point(3, 89);
			this.txtLongitude.Size = new System.Drawing.Size(152, 24);
			this.labelLongitude.Location = new System.Drawing.Point(3, 61);
			this.labelLongitude.Size = new System.Drawing.Size(152, 25);
			this.labelLongitude.Text = "Longitude                        ";

			this.menuCancel.Text = "Cancel";
			this.menuCancel.Click += new System.EventHandler(this.menuCancel_Click);
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.txtLongitude);
			this.Controls.Add(this.labelLongitude);
			this.Controls.Add(this.txtLatitude);
			this.Controls.Add(this.labelLatitude);
			this.Menu = this.mainMenu1;
			this.Text = "Go to Lat /Long";

		}

		#endregion

		private void menuDone_Click(object sender, System.EventArgs e)
		{
			// Setting DialogResult before Close lets a ShowDialog caller tell Done from Cancel.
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
