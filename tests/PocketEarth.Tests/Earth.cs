using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PocketEarth;

/// <summary>
/// PocketEarth as the README starts it: the installer's registry defaults on a fresh phone, the
/// map services stand-in as the web proxy (one for the whole run), the form shown.
/// </summary>
public static class Earth
{
    public static readonly string Services = Path.Combine(Path.GetTempPath(), "mapservices-" + Guid.NewGuid().ToString("N"));

    /// <summary>The map services stand-in, kept here so its input stays open.</summary>
    static Process s_server;

    static Earth()
    {
        Directory.CreateDirectory(Services);
        string folder = AppDomain.CurrentDomain.BaseDirectory;
        string certificates = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".local/share/wince-mapservices");
        Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(folder, "certificate") + "\" \"" + certificates + "\"") { UseShellExecute = false }).WaitForExit();
        // It ends with this process: its input, left open here, closes then.
        s_server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "MapServices.exe") + "\" --stdin \"" +
            Path.Combine(Services, "port") + "\" \"" + Path.Combine(Services, "log") + "\" \"" + Path.Combine(certificates, "local.live.com.pfx") + "\"")
            { UseShellExecute = false, RedirectStandardInput = true });
        while (!File.Exists(Path.Combine(Services, "port")) || File.ReadAllText(Path.Combine(Services, "port")).Trim().Length == 0)
            Thread.Sleep(50);
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + File.ReadAllText(Path.Combine(Services, "port")).Trim());
    }

    /// <summary>The requests the map services have had, one a line.</summary>
    public static string Requests()
    {
        string log = Path.Combine(Services, "log");
        return File.Exists(log) ? File.ReadAllText(log) : "";
    }

    public static FormPocketEarth Open(Phone phone, params string[] args)
    {
        if (!File.Exists(Path.Combine(phone.Folder, "registry.reg")))
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PocketEarth.reg"), Path.Combine(phone.Folder, "registry.reg"));
        // A new process would start a new tile manager.
        typeof(TileManager).GetField("s_singleton", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        FormPocketEarth form = new FormPocketEarth(args);
        form.Show();
        Phone.Pump(100);
        return form;
    }

    public static Map Map(FormPocketEarth form)
    {
        return (Map)Phone.Field(form, "map");
    }

    /// <summary>Runs one of the form's handlers, as its menu item or event would.</summary>
    public static void Call(Form form, string handler, EventArgs e)
    {
        form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { form, e });
    }

    public static void Call(Form form, string handler)
    {
        Call(form, handler, EventArgs.Empty);
    }

    public static void Key(FormPocketEarth form, Keys key)
    {
        Call(form, "FormPocketEarth_KeyDown", new KeyEventArgs(key));
    }

    /// <summary>Pumps messages until the condition holds, for up to ten seconds.</summary>
    public delegate bool Condition();

    public static bool Until(Condition condition)
    {
        for (int i = 0; i < 200; i++)
        {
            if (condition())
                return true;
            Phone.Pump(50);
        }
        return false;
    }

    /// <summary>
    /// Runs <paramref name="act"/> and answers, in turn, each dialog or message box it opens
    /// (a dialog may open the next); returns the message boxes' texts.
    /// </summary>
    public static System.Collections.Generic.List<string> Answers(Action act, params Action<Form>[] answers)
    {
        System.Collections.Generic.List<string> texts = new System.Collections.Generic.List<string>();
        System.Collections.Generic.List<Form> answered = new System.Collections.Generic.List<Form>();
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        timer.Interval = 50;
        timer.Tick += delegate
        {
            Form dialog = null;
            foreach (Form open in Application.OpenForms)
                if (open.Modal && open.Visible && !answered.Contains(open))
                    dialog = open;
            if (dialog == null)
                return;
            answered.Add(dialog);
            FieldInfo message = dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            texts.Add(message != null ? (string)message.GetValue(dialog) : dialog.Text);
            // Answered from the message loop, so a box the answer opens gets its own tick.
            Action<Form> answer = answered.Count > answers.Length ? Ok : answers[answered.Count - 1];
            dialog.BeginInvoke(answer, dialog);
        };
        timer.Start();
        act();
        timer.Stop();
        return texts;
    }

    /// <summary>Answers a message box with its first button.</summary>
    public static void Ok(Form messageBox)
    {
        messageBox.Close();
    }

    /// <summary>A control of a form, by its field name.</summary>
    public static T Control<T>(Form form, string name)
    {
        return (T)Phone.Field(form, name);
    }
}
