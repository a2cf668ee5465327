/*
 * A dialog that asks for a business name or category and a city/state for a search. Done trims
 * both boxes into static fields and closes with DialogResult.OK. Cancel closes with
 * DialogResult.Cancel and leaves the stored values as they were. Because the fields are static,
 * the Business and Address properties of any instance return the last accepted input. Load puts
 * that input back into the boxes, so each new dialog starts from the previous search.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsMobile.Forms;

namespace PocketEarth {
    #region Class FormBusiness
    public class FormBusiness : Form, IDisposable {

        #region Windows Forms Designer generated code

        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
        }

        #endregion

        #region Form variables
        private Label lblBusiness;
        private TextBox txtBusiness;
        private MenuItem menuDone;
        private MenuItem menuMenu;

        /// <summary>
        /// Static, so these values outlive each form instance and are shared by all of them; they
        /// start empty.
        /// </summary>
        private static string s_business = "";
        private static string s_address = "";

        public string Business {
            get { return s_business; }
        }
        public string Address {
            get { return s_address; }
        }

        private Label lblCurrentMap;
        private TextBox txtAddress;
        private Label lblAddress;
        private MenuItem menuPaste;
        private MenuItem menuCancel;
        private MainMenu mainMenu1;
        #endregion

        #region FormBusiness Constructor
        public FormBusiness() {
            InitializeComponent();
        }
        #endregion

        #region Windows Form Designer generated code
        private void InitializeComponent() {

            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuDone = new System.Windows.Forms.MenuItem();
            this.menuMenu = new System.Windows.Forms.MenuItem();
            this.lblBusiness = new System.Windows.Forms.Label();
            this.txtBusiness = new System.Windows.Forms.TextBox();
            this.lblCurrentMap = new System.Windows.Forms.Label();
            this.txtAddress = new System.Windows.Forms.TextBox();
            this.lblAddress = new System.Windows.Forms.Label();
            this.menuPaste = new System.Windows.Forms.MenuItem();
            this.menuCancel = new System.Windows.Forms.MenuItem();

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
            this.menuMenu.MenuItems.Add(this.menuPaste);
            this.menuMenu.MenuItems.Add(this.menuCancel);
            this.menuMenu.Text = "Menu";
            this.menuMenu.Popup += new System.EventHandler(this.menuMenu_Popup);
            // 
            // lblBusiness
            // 
            this.lblBusiness.Location = new System.Drawing.Point(3, 10);
            this.lblBusiness.Size = new System.Drawing.Size(170, 22);
            this.lblBusiness.Text = "Business name or category:";
            // 
            // txtBusiness
            // 
            this.txtBusiness.Location = new System.Drawing.Point(4, 35);
            this.txtBusiness.Size = new System.Drawing.Size(170, 24);
            // 
            // lblCurrentMap
            // 
            this.lblCurrentMap.Font = new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Regular);
            this.lblCurrentMap.Location = new System.Drawing.Point(3, 118);
            this.lblCurrentMap.Size = new System.Drawing.Size(170, 55);
            this.lblCurrentMap.Text = "(If left blank, the current visible map will be searched.)";
            // 
            // txtAddress
            // 
            this.txtAddress.Location = new System.Drawing.Point(4, 91);
            this.txtAddress.Size = new System.Drawing.Size(169, 24);
            // 
            // lblAddress
            // 
            this.lblAddress.Location = new System.Drawing.Point(3, 66);
            this.lblAddress.Size = new System.Drawing.Size(170, 22);
            this.lblAddress.Text = "City, State:";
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

            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.lblBusiness);
            this.Controls.Add(this.txtBusiness);
            this.Controls.Add(this.lblCurrentMap);
            this.Controls.Add(this.txtAddress);
            this.Controls.Add(this.lblAddress);
            this.Menu = this.mainMenu1;
            this.Text = "Find a Business";
            this.Load += new EventHandler(this.FormBusiness_Load);
        }
        #endregion

        #region Windows Events
        private void menuCancel_Click(object sender, EventArgs e) {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
        private void menuDone_Click(object sender, EventArgs e) {
            s_business = txtBusiness.Text.Trim();
            s_address = txtAddress.Text.Trim();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
        private void FormBusiness_Load(object sender, System.EventArgs e) {
            // On OS versions below 5, the label gets a shorter text.
            if (FormPocketEarth.OsVersion < 5) {
                lblBusiness.Text = "Business name/category";
            }

            DpiHelper.AdjustAllControls(this);

            txtBusiness.Text = s_business;
            txtAddress.Text = s_address;
            
            txtBusiness.Focus();
            // Selecting the restored text lets the user replace the previous search by typing
            // straight away.
            txtBusiness.SelectAll();
        }
        private void menuPaste_Click(object sender, EventArgs e) {
            Utility.Paste();
        }
        private void menuMenu_Popup(object sender, EventArgs e) {
            // Paste is enabled only while the clipboard reports text, checked each time the menu
            // opens.
            menuPaste.Enabled = Utility.IsClipboardTextAvailable();
        }
        
        #endregion


        #region IDisposable Members

        void IDisposable.Dispose() {
            base.Dispose();
        }

        #endregion
    }
    #endregion

}
