/*
 * Locks the device by covering the screen and capturing keys until two configured keys are pressed
 * together and then both released. The first time the form gets focus it goes fullscreen and
 * topmost, treats the display according to lockMode, and opens input through gx.dll. Form1_Closing
 * undoes these steps only if that setup ran. KeyDown and KeyUp share the unlock flags, and in
 * keep-off mode they also restart hogTimer, which keeps forcing the display off.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// deltaLock main application.
/// </summary>
public class DeltaLock : Form
{

  //members
  private System.Windows.Forms.Label label1;
  private System.Windows.Forms.Label label2;

  /// <summary>
  /// Set on the first GotFocus and cleared in Closing, so setup runs once and teardown runs only
  /// after setup.
  /// </summary>
  bool locked = false;
  /// <summary>
  /// Any value other than the three LM_ constants skips every mode branch, leaving only the input
  /// open and close.
  /// </summary>
  uint lockMode = LM_OFF;
  uint unlockButton1 = 0xc3; // END button (phone)
  uint unlockButton2 = 0xc6; // NAVIGATION WHEEL (phone)
  bool unlock1pressed = false;
  bool unlock2pressed = false;
  /// <summary>
  /// Latched once both keys were held together and never cleared, so the lock closes on the KeyUp
  /// that leaves both keys released.
  /// </summary>
  bool doUnlock = false;
  private System.Windows.Forms.Timer hogTimer;

  [System.Runtime.InteropServices.DllImport("gx.dll", EntryPoint = "#9")]
  public static extern int GXOpenInput();

  [System.Runtime.InteropServices.DllImport("gx.dll", EntryPoint = "#3")]
  public static extern int GXCloseInput();

  private void InitializeComponent() {
    this.hogTimer = new System.Windows.Forms.Timer();
    this.label1 = new System.Windows.Forms.Label();
    this.label2 = new System.Windows.Forms.Label();
    // 
    // hogTimer
    // 
    this.hogTimer.Tick += new System.EventHandler(this.hogTimer_Tick);
    // 
    // label1
    // 
    this.label1.ForeColor = System.Drawing.Color.Red;
    this.label1.Location = new System.Drawing.Point(8, 8);
    this.label1.Size = new System.Drawing.Size(224, 16);
    this.label1.Text = "deltaLock 0.05";
    // 
    // label2
    // 
    this.label2.ForeColor = System.Drawing.Color.Red;
    this.label2.Location = new System.Drawing.Point(8, 24);
    this.label2.Size = new System.Drawing.Size(224, 20);
    this.label2.Text = "Copyright © 2005 Jane Example";
    // 
    // DeltaLock
    // 
    this.BackColor = System.Drawing.Color.Black;
    this.Controls.Add(this.label2);
    this.Controls.Add(this.label1);
    this.MaximizeBox = false;
    this.MinimizeBox = false;
    this.Text = "deltaLock";
    // add event handlers
    this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyDown);
    this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
    this.GotFocus += new System.EventHandler(this.Form1_GotFocus);
    this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyUp);
  }

  /// <summary>
  /// Constructor.
  /// </summary>
  public DeltaLock() {
    //
    // Required: Initialize form
    //
    InitializeComponent();

    // Load settings from registry
    RegistryKey key = RegistryKey.Open(RegistryKey.HKEY_LOCAL_MACHINE,@"Software\deltaLock");
    // If the key is missing the defaults stay, and LoadValue leaves a field unchanged when its
    // value is absent or not a DWORD.
    if (key != null) {
      key.LoadValue("lockMode", ref lockMode);
      key.LoadValue("unlockButton1", ref unlockButton1);
      key.LoadValue("unlockButton2", ref unlockButton2);
    }
  }

  /// <summary>
  /// Clean up any resources being used.
  /// </summary>
  protected override void Dispose(bool disposing) {
    base.Dispose(disposing);
  }

  private static uint LM_OFF = 0;
  private static uint LM_KEEPOFF = 1;
  private static uint LM_BLACK = 2;
	
  /// <summary>
  /// After a key press sets a 2000 ms pause, the first tick forces the display off and switches to
  /// 100 ms, so the display is then re-forced off every 100 ms.
  /// </summary>
  private void hogTimer_Tick(object sender, System.EventArgs e) {
    ScreenManipulator.FullscreenOn(this);
    ScreenManipulator.ScreenOff();
    hogTimer.Interval = 100;
  }

  private void Form1_GotFocus(object sender, System.EventArgs e) {
    if (locked)
      return;
    locked=true;

    // LM_OFF turns the display off once, LM_KEEPOFF also starts hogTimer, and LM_BLACK leaves the
    // display on behind the black form.
    if (lockMode == LM_OFF) {
      ScreenManipulator.FullscreenOn(this);
      ScreenManipulator.ScreenOff();
    }
    if (lockMode == LM_KEEPOFF) {
      ScreenManipulator.FullscreenOn(this);
      ScreenManipulator.ScreenOff();
      hogTimer.Enabled = true;
    }
    if (lockMode == LM_BLACK) {
      ScreenManipulator.FullscreenOn(this);
    }
    GXOpenInput();
  }

  private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
    if (!locked)
      return;
    locked=false;

    if (lockMode == LM_OFF) {
      ScreenManipulator.ScreenOn();
      ScreenManipulator.FullscreenOff(this);
    }
    if (lockMode == LM_KEEPOFF) {
      // The timer stops before ScreenOn so that a later tick cannot turn the display off again.
      hogTimer.Enabled = false;
      ScreenManipulator.ScreenOn();
      ScreenManipulator.FullscreenOff(this);
    }
    if (lockMode == LM_BLACK) {
      ScreenManipulator.FullscreenOff(this);
    }
    GXCloseInput();
  }

  private void Form1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
    if (lockMode == LM_KEEPOFF) {
      hogTimer.Enabled = false;
      hogTimer.Interval = 2000;
      hogTimer.Enabled = true;
    }
    
    // If both settings name the same key, one press sets both flags and is enough to arm the
    // unlock.
    if (e.KeyValue == unlockButton1)
      unlock1pressed=true;
    if (e.KeyValue == unlockButton2)
      unlock2pressed=true;

    if (unlock1pressed && unlock2pressed)
      doUnlock=true;
  }

  private void Form1_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {    
    if (e.KeyValue == unlockButton1)
      unlock1pressed=false;
    if (e.KeyValue == unlockButton2)
      unlock2pressed=false;

    // Example: press END, press the wheel, release END; the wheel is still held, so nothing
    // happens until it is released and Close runs.
    if (doUnlock && !unlock1pressed && !unlock2pressed)
      Close();
  }

  /// <summary>
  /// This thread starts here.
  /// </summary>
  public static void Main(string[] parameters) {
    Application.Run(new DeltaLock());
  }

}
