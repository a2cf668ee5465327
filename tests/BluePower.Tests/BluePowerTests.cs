/*
 * Checks how BluePower's hidden form sets the Bluetooth radio from AC power, the stored
 * SetDiscoverable choice and the Handsfree state. Start writes the phone state and the registry
 * before each form is created, and Tick runs the timer's check at once through reflection.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using BluePower;
using Xunit;

public class BluePowerTests
{
    /// <summary>BluePower's hidden form as Main starts it, with its 5 s timer ticked by the test.</summary>
    class Hidden : frmTemp
    {
        public void RaiseActivated() { OnActivated(EventArgs.Empty); }
        public void Tick()
        {
            // The handler is private to frmTemp, so it is looked up by name; calling it runs one
            // check without waiting for the timer.
            typeof(frmTemp).GetMethod("tmrCheckAC_Tick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, new object[] { this, EventArgs.Empty });
        }
    }

    /// <summary>A phone whose settings, power and radio the test sets before BluePower starts.</summary>
    static Phone Start(string ac, string radio, int setDiscoverable, int handsfree)
    {
        Phone phone = new Phone();
        phone.Set("ac", ac);
        phone.Set("bluetooth", radio);
        // Deleting the key, with no error if it is absent, gives a first run; a negative
        // setDiscoverable keeps it that way.
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\BluePower", false);
        if (setDiscoverable >= 0)
            Registry.CurrentUser.CreateSubKey(@"Software\BluePower").SetValue("SetDiscoverable", setDiscoverable);
        Registry.LocalMachine.CreateSubKey(@"System\State\Hardware").SetValue("Handsfree", handsfree);
        return phone;
    }

    static Hidden Show()
    {
        Hidden form = new Hidden();
        form.Show();
        return form;
    }

    [Fact]
    public void OnAcPowerTheRadioBecomesConnectableOrDiscoverableAsSet()
    {
        using (Phone phone = Start("on", "off", 0, 0))
        {
            Show().Tick();
            Assert.Equal("connectable", phone.Get("bluetooth"));
            Assert.Equal("bluetooth radio connectable", phone.Log()[0]);
        }
        using (Phone phone = Start("on", "off", 1, 0))
        {
            Show().Tick();
            Assert.Equal("discoverable", phone.Get("bluetooth"));
        }
    }

    [Fact]
    public void UnpluggedTheRadioGoesOffUnlessAHandsfreeDeviceIsConnected()
    {
        using (Phone phone = Start("off", "connectable", 0, 1))
        {
            Hidden form = Show();
            form.Tick();
            Assert.Equal("connectable", phone.Get("bluetooth"));

            // Clearing Handsfree between ticks turns the radio off at the next check, and the log
            // then holds only that one change.
            Registry.LocalMachine.CreateSubKey(@"System\State\Hardware").SetValue("Handsfree", 0);
            form.Tick();
            Assert.Equal("off", phone.Get("bluetooth"));
            Assert.Equal(new string[] { "bluetooth radio off" }, phone.Log());
        }
    }

    [Fact]
    public void FirstRunStoresConnectableStaysHiddenAndLeavesAnUnchangedRadioAlone()
    {
        using (Phone phone = Start("on", "connectable", -1, 0))
        {
            Hidden form = Show();
            form.RaiseActivated();
            Assert.False(form.Visible);
            // Activation writes 0 when no choice is stored, and the empty log after the tick shows
            // that a radio already connectable is not set again.
            Assert.Equal(0, Registry.CurrentUser.OpenSubKey(@"Software\BluePower").GetValue("SetDiscoverable"));
            form.Tick();
            Assert.Empty(phone.Log());
        }
    }

    [Fact]
    public void DiscoverableIsNeverSwitchedDownToConnectableOnAcPower()
    {
        using (Phone phone = Start("on", "discoverable", 0, 0))
        {
            Show().Tick();
            Assert.Equal("discoverable", phone.Get("bluetooth"));
            Assert.Empty(phone.Log());
        }
    }
}
