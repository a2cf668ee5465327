using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using PocketEarth;
using Xunit;

public class AgentTests
{
    /// <summary>The plug-in stand-in sending the commands; its output so far once it ends.</summary>
    static Process Plugin(params string[] commands)
    {
        return Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "map-plugin"),
            string.Join(" ", commands)) { UseShellExecute = false, RedirectStandardOutput = true });
    }

    static string Output(Process plugin)
    {
        StringBuilder output = new StringBuilder();
        // Lines arrive on another thread, so the builder is locked; a null Data marks the end of
        // the stream and is skipped.
        plugin.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e) { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        plugin.BeginOutputReadLine();
        Earth.Until(delegate { return plugin.HasExited; });
        // The WaitForExit with no timeout also waits until the redirected output has been read to
        // its end, so no line is lost.
        plugin.WaitForExit();
        return output.ToString();
    }

    /// <summary>PocketEarth reading the GPS receiver stand-in on COM3, in the background.</summary>
    static FormPocketEarth InBackground(Phone phone, params string[] position)
    {
        string registry = Path.Combine(phone.Folder, "registry.reg");
        // PocketEarth.reg is copied into the phone folder with Gps switched from None to COM3:,
        // before the form opens and reads it.
        File.WriteAllText(registry, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PocketEarth.reg"))
            .Replace("\"Gps\"=\"None\"", "\"Gps\"=\"COM3:\""));
        LocateTests.Receiver(phone, position);
        FormPocketEarth form = Earth.Open(phone);
        // Calling the Deactivate handler puts the form in the background, where it answers the
        // plug-in.
        Earth.Call(form, "FormPocketEarth_Deactivate");
        return form;
    }

    [Fact]
    public void PluginGetsTheMapAroundTheGpsPosition()
    {
        using (Phone phone = new Phone())
        {
            FormPocketEarth form = InBackground(phone, "47.6062", "-122.3321");
            double latitude, longitude;
            // The plug-in is started only once the form has read a fix from the receiver.
            Assert.True(Earth.Until(delegate { return form.TrySerialGps(out latitude, out longitude); }));
            string output = Output(Plugin("size=240,120", "get-gps-map,zoomlevel=14"));
            Assert.Contains("answer: gps=1", output);
            Assert.Contains("image: " + Path.Combine(phone.Folder, "My Documents/MapAgent-Location.png") + " (240x120)", output);
            // The tiles around the position at zoom 14 were fetched for it.
            Assert.Contains("tiles/r02123003022002.png", Earth.Requests());
            form.Close();
            Process.Start("pkill", "-f \"gps-receiver COM3\"").WaitForExit();
        }
    }

    [Fact]
    public void NoFixGivesGps0PausedDropsAndExitResets()
    {
        using (Phone phone = new Phone())
        {
            FormPocketEarth form = InBackground(phone, "nofix");
            // With no fix the answer is gps=0, also after a size that does not parse; once the
            // form is active again a request gets no answer.
            Assert.Equal("sent: get-gps-map\nanswer: gps=0\n", Output(Plugin("get-gps-map")).Replace("\r", ""));
            Assert.Equal("sent: size=wide,100\nsent: get-gps-map\nanswer: gps=0\n", Output(Plugin("size=wide,100", "get-gps-map")).Replace("\r", ""));
            Earth.Call(form, "FormPocketEarth_Activate");
            Assert.Equal("sent: size=100,100\nsent: get-gps-map\n", Output(Plugin("size=100,100", "get-gps-map")).Replace("\r", ""));
            // The inactive plug-in is still running when the form closes and is then answered with
            // reset.
            Process plugin = Plugin("inactive");
            Phone.Pump(500);
            form.Close();
            Assert.Equal("sent: inactive\nanswer: reset\n", Output(plugin).Replace("\r", ""));
            Process.Start("pkill", "-f \"gps-receiver COM3\"").WaitForExit();
        }
    }
}
