using System;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// A fresh phone for one test: the stand-in libraries keep their state in the folder named by
/// WINCE_DEVICE, so each test points it at a new empty folder.
/// </summary>
public class Phone : IDisposable
{
    public readonly string Folder;

    public Phone()
    {
        Folder = Path.Combine(Path.GetTempPath(), "wince-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Folder);
        Environment.SetEnvironmentVariable("WINCE_DEVICE", Folder);
    }

    /// <summary>device.log as it stands, one entry a line without its time.</summary>
    public string[] Log()
    {
        string path = Path.Combine(Folder, "device.log");
        if (!File.Exists(path))
            return new string[0];
        string[] lines = File.ReadAllLines(path);
        for (int i = 0; i < lines.Length; i++)
            lines[i] = lines[i].Substring(lines[i].IndexOf(' ') + 1);
        return lines;
    }

    public void Set(string input, string value)
    {
        File.WriteAllText(Path.Combine(Folder, input), value + "\n");
    }

    public string Get(string state)
    {
        string path = Path.Combine(Folder, state);
        return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
    }

    /// <summary>A field of the program's own, by its name in the program.</summary>
    public static object Field(object target, string name)
    {
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            System.Reflection.FieldInfo field = type.GetField(name, System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
            if (field != null)
                return field.GetValue(target);
        }
        throw new ArgumentException(name);
    }

    /// <summary>Runs the message loop for a while, so timers tick and posted messages arrive.</summary>
    public static void Pump(int milliseconds)
    {
        DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
        while (DateTime.Now < end)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Runs <paramref name="act"/> and answers the dialog it opens with <paramref name="answer"/>,
    /// from a timer on the UI thread, as a person would; returns the dialog's message text.
    /// </summary>
    public static string Answer(System.Action act, System.Action<Form> answer)
    {
        string text = null;
        Timer timer = new Timer();
        timer.Interval = 50;
        timer.Tick += delegate
        {
            foreach (Form open in Application.OpenForms)
            {
                if (open.Modal)
                {
                    timer.Stop();
                    System.Reflection.FieldInfo message = open.GetType().GetField("msgbox_text",
                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    text = message != null ? (string)message.GetValue(open) : open.Text;
                    answer(open);
                    return;
                }
            }
        };
        timer.Start();
        act();
        timer.Stop();
        return text;
    }

    public void Dispose()
    {
        Directory.Delete(Folder, true);
    }
}
