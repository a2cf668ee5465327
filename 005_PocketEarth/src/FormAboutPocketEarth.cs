/*
 * Shows the program's name and version, taken from FormPocketEarth's static values, with a Done
 * menu that closes the form with an OK result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PocketEarth
{
	/// <summary>
	/// The program's name and version.
	/// </summary>
	public class FormAboutPocketEarth : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.MenuItem menuDone;
		private System.Windows.Forms.MainMenu mainMenu1;

		public FormAboutPocketEarth()
		{
			InitializeComponent();
			// Runs after InitializeComponent so that the controls it adjusts already exist.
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
			this.lblName = new System.Windows.Forms.Label();
			this.lblVersion = new System.Windows.Forms.Label();
			this.mainMenu1.MenuItems.Add(this.menuDone);
			this.menuDone.Text = "Done";
			this.menuDone.Click += new System.EventHandler(this.menuDone_Click);
			this.lblName.Location = new System.Drawing.Point(4, 9);
			this.lblName.Size = new System.Drawing.Size(169, 22);
			this.lblName.Text = FormPocketEarth.FullAppName;
			this.lblVersion.Location = new System.Drawing.Point(4, 34);
			this.lblVersion.Size = new System.Drawing.Size(169, 22);
			this.lblVersion.Text = "Version " + FormPocketEarth.AppVersion;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.lblVersion);
			this.Menu = this.mainMenu1;
			this.Text = "About";
		}

		#endregion

		private void menuDone_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
