/*
 * Tests the deltaLock locking window and its settings program, reached through the config extern
 * alias, against each other through the shared registry. The Lock and Config subclasses raise the
 * focus and key events the window system would, Stored and StoreMode read and write values under
 * Software\deltaLock, and the tests cover assigning keys, the three lock modes, unlocking and how
 * LoadValue reads values.
 */
extern alias config;
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

public class DeltaLockTests
{
    /// <summary>deltaLock as Main starts it, with the events the window system would raise.</summary>
    class Lock : DeltaLock
    {
        public void Gain() { OnGotFocus(EventArgs.Empty); }
        public void Down(int key) { OnKeyDown(new KeyEventArgs((Keys)key)); }
        public void Up(int key) { OnKeyUp(new KeyEventArgs((Keys)key)); }
    }

    class Config : config::DeltaLockConfig
    {
        /// <summary>
        /// A press is a key down followed by a key up, the two events the settings form lists.
        /// </summary>
        public void Press(int key) { OnKeyDown(new KeyEventArgs((Keys)key)); OnKeyUp(new KeyEventArgs((Keys)key)); }
        public Button Button(string name) { return (Button)Phone.Field(this, name); }
    }

    static uint Stored(string name)
    {
        return RegistryKey.Open(RegistryKey.HKEY_LOCAL_MACHINE, @"Software\deltaLock").GetValue(name);
    }

    static void StoreMode(uint mode)
    {
        RegistryKey.OpenCreate(RegistryKey.HKEY_LOCAL_MACHINE, @"Software\deltaLock").SetValue("lockMode", mode);
    }

    [Fact]
    public void ConfigAssignsClearsAndListsKeysAndShowsThemAtTheNextStart()
    {
        using (Phone phone = new Phone())
        {
            Config form = new Config();
            form.Show();
            ListBox events = (ListBox)Phone.Field(form, "lbEvents");

            form.Button("btnUnlock1").PerformClick();
            Assert.Equal("( ? )", form.Button("btnUnlock1").Text);
            // While a slot waits, the next key pressed is stored and shown; the events list adds
            // each event at its top, so the release is listed before the press.
            form.Press(65);
            Assert.Equal("(65)", form.Button("btnUnlock1").Text);
            Assert.Equal(65u, Stored("unlockButton1"));
            Assert.Equal("65 released", events.Items[0]);
            Assert.Equal("65 pressed", events.Items[1]);

            // clicking again cancels the wait
            form.Button("btnUnlock2").PerformClick();
            // The second click ends the wait, so the slot keeps the value it had: 198, which is
            // 0xc6, the second unlock key when none is stored.
            form.Button("btnUnlock2").PerformClick();
            form.Press(66);
            Assert.Equal("(198)", form.Button("btnUnlock2").Text);

            // an ignore button is neither assigned nor listed
            form.Button("btnUnlock2").PerformClick();
            int listed = events.Items.Count;
            // Key 16 is ignored by the form: the slot keeps waiting and the list does not grow.
            form.Press(16);
            Assert.Equal("( ? )", form.Button("btnUnlock2").Text);
            Assert.Equal(listed, events.Items.Count);

            // clear stores 0 in every waiting slot
            form.Button("btnIgnore1").PerformClick();
            // btnUnlock2 is still waiting after the ignored key and btnIgnore1 now waits too, so
            // Reset writes 0 to both.
            form.Button("btnReset").PerformClick();
            Assert.Equal("(0)", form.Button("btnUnlock2").Text);
            Assert.Equal(0u, Stored("unlockButton2"));
            Assert.Equal(0u, Stored("ignoreButton1"));

            ((ComboBox)Phone.Field(form, "cbLockMode")).SelectedIndex = 2;
            // Choosing a mode stores its index at once as lockMode, without closing the form.
            Assert.Equal(2u, Stored("lockMode"));
            form.Close();

            // A new settings form shows the stored values as soon as it is constructed, before it
            // is shown.
            Config next = new Config();
            Assert.Equal("(65)", next.Button("btnUnlock1").Text);
            Assert.Equal("(0)", next.Button("btnIgnore1").Text);
            Assert.Equal(2, ((ComboBox)Phone.Field(next, "cbLockMode")).SelectedIndex);
            next.Dispose();
        }
    }

    [Fact]
    public void TurnOffModeLocksUntilBothUnlockButtonsAreReleased()
    {
        using (Phone phone = new Phone())
        {
            Lock form = new Lock();
            form.Show();
            form.Gain();
            // Gaining focus in the default mode hides the taskbar, turns the display off and grabs
            // the buttons.
            Assert.Contains("full screen: taskbar hidden", phone.Log());
            Assert.Contains("display off", phone.Log());
            Assert.Contains("buttons grabbed", phone.Log());

            // 0xc3 and 0xc6 are the unlock keys when none are stored; the lock ends only at the
            // release that follows both being down, not at the first release.
            form.Down(0xc3);
            form.Down(0xc6);
            form.Up(0xc3);
            Assert.False(form.IsDisposed);
            form.Up(0xc6);
            Phone.Pump(100);

            Assert.True(form.IsDisposed);
            string[] log = phone.Log();
            // Unlocking turns the display on and shows the taskbar before the last log lines, and
            // releasing the buttons comes last.
            Assert.Equal("display on", log[log.Length - 5]);
            Assert.Equal("full screen: taskbar shown", log[log.Length - 4]);
            Assert.Equal("buttons released", log[log.Length - 1]);
            Assert.Equal("on", phone.Get("display"));
        }
    }

    [Fact]
    public void UnlockNeedsBothButtonsDownAtOnce()
    {
        using (Phone phone = new Phone())
        {
            Lock form = new Lock();
            form.Show();
            form.Gain();
            form.Down(0xc3);
            form.Up(0xc3);
            form.Down(0xc6);
            form.Up(0xc6);
            Phone.Pump(100);
            // Pressing one key at a time never has both down, so the lock stays open and the test
            // closes it.
            Assert.False(form.IsDisposed);
            form.Close();
        }
    }

    [Fact]
    public void KeepOffModeBlanksAgainAndPausesAfterAKey()
    {
        using (Phone phone = new Phone())
        {
            StoreMode(1);
            Lock form = new Lock();
            form.Show();
            form.Gain();
            // In mode 1 the display is turned off again while locked; 400 ms is enough for at
            // least two display off lines.
            Phone.Pump(400);
            int blanked = Array.FindAll(phone.Log(), delegate(string line) { return line == "display off"; }).Length;
            Assert.True(blanked >= 2, "display blanked " + blanked + " times");

            form.Down(65);
            // A key press sets hogTimer to 2000 ms, the pause before the display is blanked again.
            Assert.Equal(2000, ((Timer)Phone.Field(form, "hogTimer")).Interval);
            form.Close();
        }
    }

    [Fact]
    public void BlackModeKeepsTheDisplayOn()
    {
        using (Phone phone = new Phone())
        {
            // Mode 2 covers the screen and grabs the buttons but never turns the display off.
            StoreMode(2);
            Lock form = new Lock();
            form.Show();
            form.Gain();
            Assert.Contains("full screen: taskbar hidden", phone.Log());
            Assert.DoesNotContain("display off", phone.Log());
            Assert.Contains("buttons grabbed", phone.Log());
            form.Close();

            // the settings program's copy of the screen helpers covers the screen the same way
            Form other = new Form();
            // The settings program has its own ScreenManipulator, reached through the alias; its
            // full screen maximises the form as well.
            config::ScreenManipulator.FullscreenOn(other);
            Assert.Equal(FormWindowState.Maximized, other.WindowState);
            other.Dispose();
        }
    }

    [Fact]
    public void DeltaLockObeysTheButtonsAndModeChosenInConfig()
    {
        using (Phone phone = new Phone())
        {
            // Keys 65 and 66 and mode 2, chosen in the settings form, replace the defaults when
            // the lock window starts.
            Config config = new Config();
            config.Show();
            config.Button("btnUnlock1").PerformClick();
            config.Press(65);
            config.Button("btnUnlock2").PerformClick();
            config.Press(66);
            ((ComboBox)Phone.Field(config, "cbLockMode")).SelectedIndex = 2;
            config.Close();

            Lock form = new Lock();
            form.Show();
            form.Gain();
            Assert.DoesNotContain("display off", phone.Log());
            form.Down(65);
            form.Down(66);
            form.Up(65);
            form.Up(66);
            Phone.Pump(100);
            Assert.True(form.IsDisposed);
        }
    }

    [Fact]
    public void LoadValueLeavesTheValueForMissingAndOtherTypesAndTheByteFormKeepsTheLowBits()
    {
        using (Phone phone = new Phone())
        {
            // The key holds a string value and a DWORD of 0x1c3, and no value named missing.
            File.WriteAllText(Path.Combine(phone.Folder, "registry.reg"),
                "Windows Registry Editor Version 5.00\n\n[HKEY_LOCAL_MACHINE\\Software\\deltaLock]\n\"text\"=\"12\"\n\"wide\"=dword:000001c3\n");
            RegistryKey key = RegistryKey.Open(RegistryKey.HKEY_LOCAL_MACHINE, @"Software\deltaLock");
            uint value = 7;
            // LoadValue leaves its argument as it was when the value is absent or is not a DWORD.
            key.LoadValue("missing", ref value);
            Assert.Equal(7u, value);
            key.LoadValue("text", ref value);
            Assert.Equal(7u, value);
            byte low = 1;
            // Loading 0x1c3 into a byte keeps only the low eight bits, 0xc3.
            key.LoadValue("wide", ref low);
            Assert.Equal(0xc3, low);
        }
    }
}
