/*
 * A settings form for choosing which hardware key codes act as the two unlock keys and the two
 * ignore keys, and which of three lock modes to use. Each choice is stored as a DWORD under
 * HKEY_LOCAL_MACHINE\Software\deltaLock. The constructor reads the stored values over the field
 * defaults, then updateButtons copies the fields into the button captions and the combo box.
 * Clicking a key button arms that slot, and the next KeyDown that is not an ignore key fills the
 * slot and saves it at once. KeyDown and KeyUp also track which configured keys are held, and they
 * log each non-ignore key code to the list box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

public class DeltaLockConfig : System.Windows.Forms.Form
{
	private System.Windows.Forms.Button btnUnlock2;
	private System.Windows.Forms.Button btnUnlock1;
	private System.Windows.Forms.Button btnReset;
	private System.Windows.Forms.Label label1;
	private System.Windows.Forms.Label label3;
	private System.Windows.Forms.Button btnIgnore1;
	private System.Windows.Forms.Button btnIgnore2;
	private System.Windows.Forms.Label label4;
	private System.Windows.Forms.ComboBox cbLockMode;
	private System.Windows.Forms.ListBox lbEvents;

	//constructor
	public DeltaLockConfig()
	{
		InitializeComponent();

		// lade Konfiguration
		RegistryKey k;
		if ((k = RegistryKey.Open(RegistryKey.HKEY_LOCAL_MACHINE, "Software\\deltaLock")) != null)
		{
			// A stored mode outside the combo box's item range falls back to 0, so the
			// SelectedIndex assignment in updateButtons stays valid. Values that are missing leave
			// the field defaults untouched.
			k.LoadValue("lockMode", ref lockMode); if(lockMode < 0 || lockMode >= cbLockMode.Items.Count) lockMode = 0;
			k.LoadValue("unlockButton1", ref unlockButton1);
			k.LoadValue("unlockButton2", ref unlockButton2);
			k.LoadValue("ignoreButton1", ref ignoreButton1);
			k.LoadValue("ignoreButton2", ref ignoreButton2);
		}

		// This has to run after the loads so the controls show the stored values. Setting
		// SelectedIndex here raises SelectedIndexChanged when the index changes, and that handler
		// writes lockMode back to the registry.
		updateButtons();
	}
	
	/// <summary>
	/// Each caption has three states, shown here for key code 195: "( ? )" while the slot waits for
	/// a key, "&lt;195&gt;" while that key is held down, and "(195)" otherwise.
	/// </summary>
	protected void updateButtons()
	{
		btnUnlock1.Text = unlock1assigning ? "( ? )" : unlock1pressed ? "<" + (int)unlockButton1 + ">" : "(" + (int)unlockButton1 + ")";
		btnUnlock2.Text = unlock2assigning ? "( ? )" : unlock2pressed ? "<" + (int)unlockButton2 + ">" : "(" + (int)unlockButton2 + ")";
		btnIgnore1.Text = ignore1assigning ? "( ? )" : ignore1pressed ? "<" + (int)ignoreButton1 + ">" : "(" + (int)ignoreButton1 + ")";
		btnIgnore2.Text = ignore2assigning ? "( ? )" : ignore2pressed ? "<" + (int)ignoreButton2 + ">" : "(" + (int)ignoreButton2 + ")";
		cbLockMode.SelectedIndex = (int)lockMode;
	}

	/// <summary>
	/// Index into cbLockMode's items, kept in step with the combo box and stored as "lockMode".
	/// </summary>
	private uint lockMode = 0; //0 = turnscreenoff, 1 = turnscreenoff & hog fullscreen, 2 = black screen
	private uint unlockButton1 = 195; // CE-A
	private uint unlockButton2 = 198; // CE-D
	private uint ignoreButton1 = 91;  // LeftWindows
	private uint ignoreButton2 = 16;  // Shift
	/// <summary>
	/// Held-down flags. KeyDown sets them and KeyUp clears them when the key code matches the slot.
	/// They only change the caption brackets.
	/// </summary>
	private bool unlock1pressed = false;
	private bool unlock2pressed = false;
	private bool ignore1pressed = false;
	private bool ignore2pressed = false;
	/// <summary>
	/// Armed flags, toggled by each slot's button. While a flag is true, the next qualifying
	/// KeyDown or a clear assigns that slot and resets the flag. Several slots can be armed at
	/// once, and then they all take the same key.
	/// </summary>
	private bool unlock1assigning = false;
	private bool unlock2assigning = false;
	private bool ignore1assigning = false;
	private bool ignore2assigning = false;

	/// <summary>
	/// These are called as a pair: GXOpenInput each time the form gains focus, and GXCloseInput
	/// when it closes.
	/// </summary>
	[DllImportAttribute("gx.dll", EntryPoint="#9")] public static extern int GXOpenInput();
	[DllImportAttribute("gx.dll", EntryPoint="#3")] public static extern int GXCloseInput();
	/// <summary>
	/// The main entry point for the application.
	/// </summary>
	static void Main(string[] parameters)
	{
		Application.Run(new DeltaLockConfig());
	}

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		base.Dispose( disposing );
	}

	private void DeltaLockConfig_GotFocus(object sender, EventArgs e)
	{
		GXOpenInput();
	}

	private void DeltaLockConfig_Closing(object sender, System.ComponentModel.CancelEventArgs e)
	{
		GXCloseInput();
	}

	#region Windows Form Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		this.lbEvents = new System.Windows.Forms.ListBox();
		this.btnUnlock2 = new System.Windows.Forms.Button();
		this.btnUnlock1 = new System.Windows.Forms.Button();
		this.btnReset = new System.Windows.Forms.Button();
		this.label1 = new System.Windows.Forms.Label();
		this.label3 = new System.Windows.Forms.Label();
		this.btnIgnore1 = new System.Windows.Forms.Button();
		this.btnIgnore2 = new System.Windows.Forms.Button();
		this.label4 = new System.Windows.Forms.Label();
		this.cbLockMode = new System.Windows.Forms.ComboBox();
		// 
		// lbEvents
		// 
		this.lbEvents.Items.Add("deltaLock 0.05");
		this.lbEvents.Items.Add("Copyright © 2005 Jane Example");
		this.lbEvents.Items.Add("");
		this.lbEvents.Items.Add("I'd love to get some feedback!");
		this.lbEvents.Items.Add("");
		this.lbEvents.Items.Add("http://www.devsite.example");
		this.lbEvents.Items.Add("        /users/jane/deltaLock/");
		this.lbEvents.Items.Add("");
		this.lbEvents.Items.Add("Click on the button(s) you wish to ");
		this.lbEvents.Items.Add("change, then press the corresponding ");
		this.lbEvents.Items.Add("hardware button or click [clear].");
		this.lbEvents.Location = new System.Drawing.Point(8, 128);
		this.lbEvents.Size = new System.Drawing.Size(224, 158);
		// 
		// btnUnlock2
		// 
		this.btnUnlock2.Location = new System.Drawing.Point(168, 8);
		this.btnUnlock2.Size = new System.Drawing.Size(64, 20);
		this.btnUnlock2.Text = "...";
		this.btnUnlock2.Click += new System.EventHandler(this.btnUnlock2_Click);
		// 
		// btnUnlock1
		// 
		this.btnUnlock1.Location = new System.Drawing.Point(96, 8);
		this.btnUnlock1.Size = new System.Drawing.Size(64, 20);
		this.btnUnlock1.Text = "...";
		this.btnUnlock1.Click += new System.EventHandler(this.btnUnlock1_Click);
		// 
		// btnReset
		// 
		this.btnReset.Location = new System.Drawing.Point(168, 56);
		this.btnReset.Size = new System.Drawing.Size(64, 20);
		this.btnReset.Text = "clear";
		this.btnReset.Click += new System.EventHandler(this.btnClear_Click);
		// 
		// label1
		// 
		this.label1.Location = new System.Drawing.Point(8, 8);
		this.label1.Size = new System.Drawing.Size(88, 16);
		this.label1.Text = "Unlock Buttons";
		// 
		// label3
		// 
		this.label3.Location = new System.Drawing.Point(8, 32);
		this.label3.Size = new System.Drawing.Size(88, 16);
		this.label3.Text = "Ignore Buttons";
		// 
		// btnIgnore1
		// 
		this.btnIgnore1.Location = new System.Drawing.Point(96, 32);
		this.btnIgnore1.Size = new System.Drawing.Size(64, 20);
		this.btnIgnore1.Text = "...";
		this.btnIgnore1.Click += new System.EventHandler(this.btnIgnore1_Click);
		// 
		// btnIgnore2
		// 
		this.btnIgnore2.Location = new System.Drawing.Point(168, 32);
		this.btnIgnore2.Size = new System.Drawing.Size(64, 20);
		this.btnIgnore2.Text = "...";
		this.btnIgnore2.Click += new System.EventHandler(this.btnIgnore2_Click);
		// 
		// label4
		// 
		this.label4.Location = new System.Drawing.Point(8, 80);
		this.label4.Size = new System.Drawing.Size(88, 16);
		this.label4.Text = "Lock Mode";
		// 
		// cbLockMode
		// 
		this.cbLockMode.Items.Add("turn off display");
		this.cbLockMode.Items.Add("turn off display, hog");
		this.cbLockMode.Items.Add("black screen");
		this.cbLockMode.Location = new System.Drawing.Point(96, 80);
		this.cbLockMode.Size = new System.Drawing.Size(136, 21);
		this.cbLockMode.SelectedIndexChanged += new System.EventHandler(this.cbLockMode_SelectedIndexChanged);
		// 
		// DeltaLockConfig
		// 
		this.Controls.Add(this.cbLockMode);
		this.Controls.Add(this.label4);
		this.Controls.Add(this.btnIgnore2);
		this.Controls.Add(this.btnIgnore1);
		this.Controls.Add(this.lbEvents);
		this.Controls.Add(this.btnUnlock2);
		this.Controls.Add(this.btnUnlock1);
		this.Controls.Add(this.btnReset);
		this.Controls.Add(this.label3);
		this.Controls.Add(this.label1);
		this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
		this.KeyPreview = true;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Text = "DeltaLockConfig";
		this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DeltaLockConfig_KeyDown);
		this.Closing += new System.ComponentModel.CancelEventHandler(this.DeltaLockConfig_Closing);
		this.GotFocus += new System.EventHandler(this.DeltaLockConfig_GotFocus);
		this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.DeltaLockConfig_KeyUp);
	}
	#endregion

	private void btnUnlock1_Click(object sender, System.EventArgs e)
	{
		// A second click disarms the slot without changing its key. Focus returns to the form so
		// the button does not keep it.
		this.unlock1assigning = !this.unlock1assigning;	updateButtons();	this.Focus();
	}

	private void btnUnlock2_Click(object sender, System.EventArgs e)
	{
		this.unlock2assigning = !this.unlock2assigning;	updateButtons();	this.Focus();
	}

	private void btnIgnore1_Click(object sender, System.EventArgs e)
	{
		this.ignore1assigning = !this.ignore1assigning;	updateButtons();	this.Focus();
	}

	private void btnIgnore2_Click(object sender, System.EventArgs e)
	{
		this.ignore2assigning = !this.ignore2assigning;	updateButtons();	this.Focus();
	}

	private void btnClear_Click(object sender, System.EventArgs e)
	{
		// Each armed slot is set to 0, saved and disarmed, while unarmed slots keep their keys. If
		// nothing is armed, the click only refreshes the captions.
		if(unlock1assigning) { unlock1assigning = false; unlockButton1 = 0; RegistryKey k; if((k = RegistryKey.OpenCreate(RegistryKey.HKEY_LOCAL_MACHINE, "Software\\deltaLock")) != null) k.SetValue("unlockButton1", unlockButton1); }
		if(unlock2assigning) { unlock2assigning = false; unlockButton2 = 0; RegistryKey k; if((k = RegistryKey.OpenCreate(RegistryKey.HKEY_LOCAL_MACHINE, "Software\\deltaLock")) != null) k.SetValue("unlockButton2", unlockButton2); }
		if(ignore1assigning) { ignore1assigning = false; ignoreButton1 = 0; RegistryKey k; if((k = RegistryKey.OpenCreate(RegistryKey.HKEY_LOCAL_MACHINE, "Software\\deltaLock")) != null) k.SetValue("ignoreButton1", ignoreButton1); }
		if(ignore2assigning) { ignore2assigning = false; ignoreButton2 = 0; RegistryKey k; if((k = RegistryKey.OpenCreate(RegistryKey.HKEY_LOCAL_MACHINE, "Software\\deltaLock")) != null) k.SetValue("ignoreButton2", ignoreButton2); }

		this.updateButtons();

		this.Focus();
	}

	private void DeltaLockConfig_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
	{
		// A key equal to either ignore key is neither assigned to an armed slot nor logged, so an
		// ignore key can't be picked for another slot here. It can still set the held-down flags
		// below.
		bool irrelevant = ((e.KeyValue == ignoreButton1) || (e.KeyValue == ignoreButton2));

		if(this.unlock1assigning && !irrelevant)
		{
			this.unlock1assigning = false;
			// KeyValue is saved immediately under the slot's value name. For example, pressing key
			// 195 while unlock1 is armed gives unlockButton1 = 195. The check below then marks it
			// held, so the caption reads "<195>" until the key is released.
			unlockButton1 = (uint)e.KeyValue;
	
			RegistryKey k;
			if((k = RegistryKey.OpenCreate(RegistryKey.HKEY_LOCAL_MACHINE, "Software\\deltaLock")) != null)
				k.SetValue("unlockButton1", unlockButton1);
		}
		
		if(this.unlock2assigning && !irrelevant)
		{
			this.unlock2assigning = false;
			unlockButton2 = (uint)e.KeyValue;
	
			RegistryKey k;
			if((k = RegistryKey.OpenCreate(RegistryKey.HKEY_LOCAL_MACHINE, "Software\\deltaLock")) != null)
				k.SetValue("unlockButton2", unlockButton2);
		}
		
		if(this.ignore1assigning && !irrelevant)
		{
			this.ignore1assigning = false;
			ignoreButton1 = (uint)e.KeyValue;
	
			RegistryKey k;
			if((k = RegistryKey.OpenCreate(RegistryKey.HKEY_LOCAL_MACHINE, "Software\\deltaLock")) != null)
				k.SetValue("ignoreButton1", ignoreButton1);
		}
		
		if(this.ignore2assigning && !irrelevant)
		{
			this.ignore2assigning = false;
			ignoreButton2 = (uint)e.KeyValue;
	
			RegistryKey k;
			if((k = RegistryKey.OpenCreate(RegistryKey.HKEY_LOCAL_MACHINE, "Software\\deltaLock")) != null)
				k.SetValue("ignoreButton2", ignoreButton2);
		}

		// These comparisons come after any assignment, so a freshly assigned key shows as held at
		// once.
		if(e.KeyValue == unlockButton1) unlock1pressed = true;
		if(e.KeyValue == unlockButton2) unlock2pressed = true;
		if(e.KeyValue == ignoreButton1) ignore1pressed = true;
		if(e.KeyValue == ignoreButton2) ignore2pressed = true;

		// The newest entry goes in at index 0, above the help text the list box starts with.
		if(!irrelevant) lbEvents.Items.Insert(0, e.KeyValue + " pressed");
		
		this.updateButtons();
	}

	private void DeltaLockConfig_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
	{
		// This is the same ignore-key test as in KeyDown. Here it only keeps ignore keys out of
		// the log.
		bool irrelevant = ((e.KeyValue == ignoreButton1) || (e.KeyValue == ignoreButton2));

		if(e.KeyValue == unlockButton1) unlock1pressed = false;
		if(e.KeyValue == unlockButton2) unlock2pressed = false;
		if(e.KeyValue == ignoreButton1) ignore1pressed = false;
		if(e.KeyValue == ignoreButton2) ignore2pressed = false;

		if(!irrelevant) lbEvents.Items.Insert(0, e.KeyValue + " released");
		
		this.updateButtons();
	}

	private void cbLockMode_SelectedIndexChanged(object sender, EventArgs e)
	{
		// The new mode is saved as soon as it changes, including when updateButtons sets
		// SelectedIndex from the loaded value.
		lockMode = (uint)this.cbLockMode.SelectedIndex;
		RegistryKey k;
		if((k = RegistryKey.OpenCreate(RegistryKey.HKEY_LOCAL_MACHINE, "Software\\deltaLock")) != null)
		k.SetValue("lockMode", lockMode);
	}
}
