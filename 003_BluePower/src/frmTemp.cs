/*
 * Runs as a hidden form that switches the Bluetooth radio to match the power source every five
 * seconds, using the designer's timer. On AC power it chooses discoverable or connectable mode
 * from a per-user registry setting, and on battery it chooses off. Load reads or creates that
 * setting and records the radio's current mode in m_enmState. Each tick compares its target mode
 * against that record and calls SetState only on a change.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.Win32;

namespace BluePower
{
    public partial class frmTemp : System.Windows.Forms.Form
    {
        public frmTemp()
        {
            this.Activated += new EventHandler(frmTemp_Activated);
            this.Load += new EventHandler(frmTemp_Load);

            // This call is required by the Windows Form Designer.
            InitializeComponent();
        }

        [STAThread]
        public static void Main()
        {
            Application.Run(new frmTemp());
        }

        private static BthRadio m_objRadio = new BthRadio();
        private static PowerManagement m_objPower = new PowerManagement();
        /// <summary>
        /// Holds the last mode read from or applied to the radio, and is updated only alongside
        /// SetState.
        /// </summary>
        private BthRadio.RadioMode m_enmState;
        private bool m_blnSetDiscoverable;

        /// <summary>
        /// Hides the form every time it is activated, so the program shows no window while the
        /// timer keeps ticking.
        /// </summary>
        private void frmTemp_Activated(object sender, EventArgs e)
        {
            // Make this form invisible
            this.Hide();
            this.Visible = false;
            this.Enabled = false;
            Application.DoEvents();
        }

        private void tmrCheckAC_Tick(object sender, EventArgs e)
        {
            // Check AC Status
            BthRadio.RadioMode enmNewState;

            if (m_objPower.IsACConnected())
            {
                if (m_blnSetDiscoverable)
                {
                    enmNewState = BthRadio.RadioMode.Discoverable;
                }
                else
                {
                    enmNewState = BthRadio.RadioMode.Connectable;
                }
            }
            else
            {
                enmNewState = BthRadio.RadioMode.RadioOff;
            }

            // Skipped cases leave m_enmState unchanged, so they are checked again on the next
            // tick. For example, unplugging while a hands-free device is connected turns the radio
            // off only after it disconnects.
            if (m_enmState != enmNewState)
            {
                if (enmNewState == BthRadio.RadioMode.Connectable & m_enmState == BthRadio.RadioMode.Discoverable)
                {
                    // This may be driving the Bluetooth windows to close, do nothing
                }
                else if (enmNewState == BthRadio.RadioMode.RadioOff && IsBluetoothConnected())
                {
                    // Bluetooth device is connected, do nothing
                }
                else
                {
                    m_objRadio.SetState(enmNewState);

                    m_enmState = enmNewState;
                }
            }
        }

        public bool IsBluetoothConnected()
        {
            RegistryKey objKey;

            // A missing key is treated as no connected device.
            objKey = Registry.LocalMachine.OpenSubKey("System\\State\\Hardware");
            if (objKey != null)
            {
                bool blnConnected = (Conversion.Val(objKey.GetValue("Handsfree")) != 0);
                objKey.Close();
                return blnConnected;
            }
            else
            {
                return false;
            }
        }

        private void frmTemp_Load(object sender, EventArgs e)
        {
            RegistryKey objKey;

            objKey = Registry.CurrentUser.OpenSubKey("Software\\BluePower");
            if (objKey != null)
            {
                // Any positive value enables discoverable mode: 1 enables it, while 0 or a
                // negative value leaves connectable mode.
                m_blnSetDiscoverable = Conversion.Val(objKey.GetValue("SetDiscoverable")) > 0;
            }
            else
            {
                // On first run the key is created with SetDiscoverable set to 0, which matches the
                // false flag.
                objKey = Registry.CurrentUser.CreateSubKey("Software\\BluePower");
                objKey.SetValue("SetDiscoverable", 0);
                m_blnSetDiscoverable = false;
            }
            objKey.Close();

            // Starting from the radio's real mode stops the first tick from re-applying a mode
            // that is already in effect.
            m_enmState = m_objRadio.GetState();
        }
    }
}
