/*
 * A dialog that edits two map storage settings kept as registry values: the cache size in KB and
 * the storage location. Load reads both values from the key given by
 * FormPocketEarth.OpenRegistryKey into the text box and the combo box. Done writes them back and
 * closes the form, and Cancel closes without writing. Each handler opens and closes its own key
 * handle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PocketEarth
{
	public class FormMapCache : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblCacheSize;
		private System.Windows.Forms.TextBox txtCachedFileSize;
		private System.Windows.Forms.Label lblKB;
		private System.Windows.Forms.MenuItem menuDone;
		private System.Windows.Forms.MenuItem menuCancel;
		private System.Windows.Forms.ComboBox cmbStorageLocation;
		private System.Windows.Forms.Label lblStorageLocation;
		private System.Windows.Forms.MainMenu mainMenu1;

		private FormPocketEarth m_frmPocketEarth;

		public FormMapCache(FormPocketEarth frmPocketEarth)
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
            this.lblCacheSize = new System.Windows.Forms.Label();
            this.txtCachedFileSize = new System.Windows.Forms.TextBox();
            this.lblKB = new System.Windows.Forms.Label();
            this.cmbStorageLocation = new System.Windows.Forms.ComboBox();
            this.lblStorageLocation = new System.Windows.Forms.Label();
            this.mainMenu1.MenuItems.Add(this.menuDone);
            this.mainMenu1.MenuItems.Add(this.menuCancel);
            this.menuDone.Text = "Done";
            this.menuDone.Click += new System.EventHandler(this.menuDone_Click);
            this.menuCancel.Text = "Cancel";
            this.menuCancel.Click += new System.EventHandler(this.menuCancel_Click);
            this.lblCacheSize.Location = new System.Drawing.Point(4, 50);
            this.lblCacheSize.Size = new System.Drawing.Size(169, 36);
            this.lblCacheSize.Text = "Approximate storage space to use for maps:";
            this.txtCachedFileSize.Location = new System.Drawing.Point(4, 89);
            this.txtCachedFileSize.Size = new System.Drawing.Size(38, 24);
            this.txtCachedFileSize.Text = "500";
            this.lblKB.Location = new System.Drawing.Point(42, 92);
            this.lblKB.Size = new System.Drawing.Size(47, 18);
            this.lblKB.Text = "KB";  
            this.cmbStorageLocation.Items.Add("Built-in storage");
            this.cmbStorageLocation.Items.Add("Removable storage card");          
            this.cmbStorageLocation.Location = new System.Drawing.Point(4, 23);
            this.cmbStorageLocation.Size = new System.Drawing.Size(169, 24);
            this.lblStorageLocation.Location = new System.Drawing.Point(4, 4);
            this.lblStorageLocation.Size = new System.Drawing.Size(152, 22);
            this.lblStorageLocation.Text = "Where to store maps:";            
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.lblCacheSize);
            this.Controls.Add(this.txtCachedFileSize);
            this.Controls.Add(this.lblKB);
            this.Controls.Add(this.cmbStorageLocation);
            this.Controls.Add(this.lblStorageLocation);
            this.Menu = this.mainMenu1;
            this.Text = " ";
            this.Load += new System.EventHandler(this.FormMapCache_Load);

		}

		#endregion

		private void FormMapCache_Load(object sender, System.EventArgs e)
		{
			IntPtr regKey = FormPocketEarth.OpenRegistryKey();

			int cacheSize = (int)Registry.GetValue(regKey, "CacheSizeKB");
			txtCachedFileSize.Text = cacheSize.ToString();
   
			// Index 0 is built-in storage and 1 is the storage card, following the order of
			// Items.Add. A stored value other than -1, 0 or 1 makes this assignment throw.
			cmbStorageLocation.SelectedIndex = (int)Registry.GetValue(regKey, "UseStorageCard");                        
						
			Registry.CloseKey(regKey);                       			
		}

		private void menuDone_Click(object sender, System.EventArgs e)
		{
			// Empty or non-numeric text throws FormatException here, before the key is opened and
			// any setting is written.
			int cacheSize = Convert.ToInt32(txtCachedFileSize.Text);

			IntPtr regKey = FormPocketEarth.OpenRegistryKey();

			// Zero leaves the stored size as it was, so typing 0 keeps a previous 500. A negative
			// number is still written.
			if (cacheSize != 0)
			{
				Registry.SetValue(regKey, "CacheSizeKB", cacheSize);
			}

			// With nothing selected, SelectedIndex is -1 and is stored as -1.
			Registry.SetValue(regKey, "UseStorageCard", cmbStorageLocation.SelectedIndex);
						
			Registry.CloseKey(regKey);
       
			this.Close();
		}

		private void menuCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
