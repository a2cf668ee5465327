using System;
using System.Drawing;
using System.Windows.Forms;

namespace PocketEarth
{
	/// <summary>
	/// Chooses the serial port of the GPS receiver and its speed. "None" reads no port.
	/// </summary>
	public class FormGpsOptions : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblPort;
		private System.Windows.Forms.ComboBox cmbPort;
		private System.Windows.Forms.Label lblBaud;
		private System.Windows.Forms.ComboBox cmbBaud;
		private System.Windows.Forms.MenuItem menuDone;
		private System.Windows.Forms.MenuItem menuCancel;
		private System.Windows.Forms.MainMenu mainMenu1;

		/// <summary>
		/// The main window, asked to reopen the GPS port once new settings are saved.
		/// </summary>
		private FormPocketEarth m_frmPocketEarth;

		public FormGpsOptions(FormPocketEarth frmPocketEarth)
		{
			m_frmPocketEarth = frmPocketEarth;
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
			this.lblPort = new System.Windows.Forms.Label();
			this.cmbPort = new System.Windows.Forms.ComboBox();
			this.lblBaud = new System.Windows.Forms.Label();
			this.cmbBaud = new System.Windows.Forms.ComboBox();
			this.mainMenu1.MenuItems.Add(this.menuDone);
			this.mainMenu1.MenuItems.Add(this.menuCancel);
			this.menuDone.Text = "Done";
			this.menuDone.Click += new System.EventHandler(this.menuDone_Click);
			this.menuCancel.Text = "Cancel";
			this.menuCancel.Click += new System.EventHandler(this.menuCancel_Click);
			this.lblPort.Location = new System.Drawing.Point(4, 4);
			this.lblPort.Size = new System.Drawing.Size(152, 22);
			this.lblPort.Text = "GPS port:";
			this.cmbPort.Items.Add("None");
			for (int i = 1; i <= 9; i++)
			{
				this.cmbPort.Items.Add("COM" + i + ":");
			}
			this.cmbPort.Location = new System.Drawing.Point(4, 23);
			this.cmbPort.Size = new System.Drawing.Size(169, 24);
			this.lblBaud.Location = new System.Drawing.Point(4, 54);
			this.lblBaud.Size = new System.Drawing.Size(152, 22);
			this.lblBaud.Text = "Baud rate:";
			this.cmbBaud.Items.Add("4800");
			this.cmbBaud.Items.Add("9600");
			this.cmbBaud.Items.Add("19200");
			this.cmbBaud.Items.Add("38400");
			this.cmbBaud.Items.Add("57600");
			this.cmbBaud.Items.Add("115200");
			this.cmbBaud.Location = new System.Drawing.Point(4, 73);
			this.cmbBaud.Size = new System.Drawing.Size(169, 24);
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.lblPort);
			this.Controls.Add(this.cmbPort);
			this.Controls.Add(this.lblBaud);
			this.Controls.Add(this.cmbBaud);
			this.Menu = this.mainMenu1;
			this.Text = "GPS";
			this.Load += new System.EventHandler(this.FormGpsOptions_Load);
		}

		#endregion

		/// <summary>
		/// Saved values are looked up by text among the list items; IndexOf gives -1 for a missing
		/// or unknown value, as on a first run, and Math.Max turns that into index 0, "None" and
		/// "4800".
		/// </summary>
		private void FormGpsOptions_Load(object sender, System.EventArgs e)
		{
			IntPtr regKey = FormPocketEarth.OpenRegistryKey();
			cmbPort.SelectedIndex = Math.Max(0, cmbPort.Items.IndexOf(Registry.GetValue(regKey, "Gps")));
			cmbBaud.SelectedIndex = Math.Max(0, cmbBaud.Items.IndexOf(Registry.GetValue(regKey, "Baud")));
			Registry.CloseKey(regKey);
		}

		/// <summary>
		/// Both settings are strings, as GpsCache reads them. The port is reopened with them.
		/// </summary>
		private void menuDone_Click(object sender, System.EventArgs e)
		{
			IntPtr regKey = FormPocketEarth.OpenRegistryKey();
			// Load has always selected an item, so SelectedItem is one of the listed strings.
			Registry.SetValue(regKey, "Gps", (string)cmbPort.SelectedItem);
			Registry.SetValue(regKey, "Baud", (string)cmbBaud.SelectedItem);
			Registry.CloseKey(regKey);

			this.DialogResult = DialogResult.OK;
			this.Close();
			// Called only after the registry writes, so the port opens with the new values.
			m_frmPocketEarth.OpenGpsComPort();
		}

		private void menuCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}
	}
}
