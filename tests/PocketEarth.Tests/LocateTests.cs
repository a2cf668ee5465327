/*
 * Covers how the form locates the phone: GPS on a serial port, NMEA sentence parsing, port
 * settings, and WiFi access points. GPS tests start an external receiver process on COM3, choose
 * that port in the GPS options dialog through Earth.Answers, then pump messages before asking for
 * a location. The parsing and vector tests call GpsFix and TextAccumulator directly, without a
 * Phone or form.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using PocketEarth;
using PocketEarth.SerialGps;
using Xunit;

public class LocateTests
{
    /// <summary>The GPS receiver stand-in on COM3, sending the given position (or "nofix").</summary>
    internal static Process Receiver(Phone phone, params string[] position)
    {
        // The receiver prints one line when it is ready; reading that line blocks until then, so
        // the port exists before anything opens it. Callers must kill the process when done.
        Process receiver = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gps-receiver"),
            "COM3 " + string.Join(" ", position)) { UseShellExecute = false, RedirectStandardOutput = true });
        receiver.StandardOutput.ReadLine();
        return receiver;
    }

    /// <summary>
    /// Answers the GPS options dialog by selecting the port name, colon included, and pressing
    /// Done.
    /// </summary>
    internal static Action<Form> GpsPort(string port)
    {
        return delegate(Form dialog)
        {
            Earth.Control<ComboBox>(dialog, "cmbPort").SelectedItem = port;
            Earth.Call(dialog, "menuDone_Click");
        };
    }

    /// <summary>
    /// Clicks the button whose caption, with "&amp;" mnemonics removed, equals the given text; if
    /// none matches, nothing is clicked.
    /// </summary>
    static Action<Form> Press(string button)
    {
        return delegate(Form box)
        {
            foreach (Control control in box.Controls)
                if (control is Button && control.Text.Replace("&", "") == button)
                    ((Button)control).PerformClick();
        };
    }

    [Fact]
    public void GpsCentresTheMapOnTheReceiversPosition()
    {
        using (Phone phone = new Phone())
        {
            Process receiver = Receiver(phone, "47.6062", "-122.3321");
            FormPocketEarth form = Earth.Open(phone);
            // COM7 has no receiver, so choosing it shows an open error that Earth.Ok closes.
            Assert.Contains("Could not open GPS port COM7:.  The port does not exist or is in use (error 2).",
                Earth.Answers(delegate { Earth.Call(form, "menuGpsOptions_Click"); }, GpsPort("COM7:"), Earth.Ok));
            Earth.Answers(delegate { Earth.Call(form, "menuGpsOptions_Click"); }, GpsPort("COM3:"));
            double latitude, longitude;
            // Until pumps messages for up to ten seconds until the form has read a fix; only then
            // does the GPS menu centre the map without any message box.
            Assert.True(Earth.Until(delegate { return form.TrySerialGps(out latitude, out longitude); }));
            Assert.Empty(Earth.Answers(delegate { Earth.Call(form, "menuGps_Click"); }));
            Assert.Equal(47.6062, Earth.Map(form).Latitude, 4);
            Assert.Equal(-122.3321, Earth.Map(form).Longitude, 4);
            form.Close();
            receiver.Kill();
        }
    }

    [Fact]
    public void GpsWithoutAFixSaysSo()
    {
        using (Phone phone = new Phone())
        {
            Process receiver = Receiver(phone, "nofix");
            FormPocketEarth form = Earth.Open(phone);
            Earth.Answers(delegate { Earth.Call(form, "menuGpsOptions_Click"); }, GpsPort("COM3:"));
            // Pumps for 1.5 seconds so the receiver's no-fix sentences reach the form before the
            // location is requested.
            Phone.Pump(1500);
            Assert.Equal(new string[] { "Unable to obtain a location from a GPS device." },
                Earth.Answers(delegate { Earth.Call(form, "menuGps_Click"); }, Earth.Ok).ToArray());
            // Without a fix the map stays on its start latitude.
            Assert.Equal(47.639611, Earth.Map(form).Latitude);
            form.Close();
            receiver.Kill();
        }
    }

    [Fact]
    public void GetFixReadsGgaSentencesWithAFixOnly()
    {
        // 4807.038 N is 48 degrees plus 7.038 / 60 minutes, 48.1173, and 01131.000 E is 11 + 31 /
        // 60, about 11.516667; the time field hhmmss.ss gives 12:35:19.500, and a leading newline
        // is skipped.
        GpsFix fix = GpsFix.GetFix("\n$GPGGA,123519.50,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*6C");
        Assert.Equal(48.1173, fix.Latitude, 4);
        Assert.Equal(11.516667, fix.Longitude, 4);
        Assert.Equal(new TimeSpan(0, 12, 35, 19, 500), fix.Time.TimeOfDay);
        // South and west make the values negative: 3351.000 S gives -33.85 and 15112.000 W gives
        // -151.2; this sentence has no checksum and is still accepted.
        fix = GpsFix.GetFix("$GNGGA,010203,3351.000,S,15112.000,W,2,05,1.0,10.0,M,0.0,M,,");
        Assert.Equal(-33.85, fix.Latitude, 4);
        Assert.Equal(-151.2, fix.Longitude, 4);
        // Null comes back for fix quality 0, for the same sentence with checksum 00, for a non-GGA
        // sentence and for a fragment with no "$" start.
        Assert.Null(GpsFix.GetFix("$GPGGA,123519,,,,,0,00,,,M,,M,,*6B"));
        Assert.Null(GpsFix.GetFix("$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*00"));
        Assert.Null(GpsFix.GetFix("$GPRMC,123519,A,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W*6A"));
        Assert.Null(GpsFix.GetFix("31.000,E,1,08,0.9,545.4,M,46.9,M,,*47"));

        // a sentence split between two reads of the port is joined again
        TextAccumulator accumulator = new TextAccumulator();
        byte[] first = System.Text.Encoding.ASCII.GetBytes("$GPGGA,123519.50,4807.038,N,011");
        byte[] second = System.Text.Encoding.ASCII.GetBytes("31.000,E,1,08,0.9,545.4,M,46.9,M,,*6C\r\n");
        accumulator.AccumulateBytes(first, (uint)first.Length);
        // ReadLine gives null until a line end arrives, then the whole joined sentence.
        Assert.Null(accumulator.ReadLine());
        accumulator.AccumulateBytes(second, (uint)second.Length);
        Assert.Equal(48.1173, GpsFix.GetFix(accumulator.ReadLine()).Latitude, 4);
    }

    [Fact]
    public void CourseSpeedAndBearingBetweenFixes()
    {
        double course, kph;
        // In a VTG sentence the course is the true-track field and the speed the K (km/h) field; a
        // trailing mode field is also accepted.
        Assert.True(GpsFix.GetCourseAndSpeed("$GPVTG,054.7,T,034.4,M,005.5,N,010.2,K*48", out course, out kph));
        Assert.Equal(new double[] { 54.7, 10.2 }, new double[] { course, kph });
        Assert.True(GpsFix.GetCourseAndSpeed("$GPVTG,054.7,T,034.4,M,005.5,N,010.2,K,A*25", out course, out kph));

        // at 60 degrees north a degree of longitude is half as long; due west is 270
        GpsFix from = GpsFix.GetFix("$GPGGA,120000,6000.000,N,01000.000,E,1,08,0.9,0.0,M,0.0,M,,");
        GpsFix west = GpsFix.GetFix("$GPGGA,130000,6000.000,N,00900.000,E,1,08,0.9,0.0,M,0.0,M,,");
        GpsFix south = GpsFix.GetFix("$GPGGA,120000,5900.000,N,01000.000,E,1,08,0.9,0.0,M,0.0,M,,");
        double distance, horizontal, heading;
        int elevation;
        GpsFix.ComputePolarVector(from, west, out distance, out horizontal, out heading, out elevation);
        // At 60 degrees north cos(60) = 0.5, so one degree of longitude is half of
        // MetersPerDegree.
        Assert.Equal(GpsFix.MetersPerDegree / 2, distance, 0);
        Assert.Equal(270, heading, 6);
        GpsFix.ComputePolarVector(from, south, out distance, out horizontal, out heading, out elevation);
        Assert.Equal(180, heading, 6);
        // The fixes are one hour apart (120000 to 130000), so the speed in km/h is half of
        // KmPerDegree.
        Assert.Equal(GpsFix.KmPerDegree / 2, GpsFix.ComputeSpeed(from, west), 1);
    }

    [Fact]
    public void PortSettingsAreReadFromTheirString()
    {
        using (Phone phone = new Phone())
        {
            Process receiver = Receiver(phone, "nofix");
            // Settings strings read baud-parity-data bits-stop bits-flow control; an unknown
            // parity letter throws ArgumentException and a baud of 4801 throws
            // ApplicationException.
            ComPort port = new ComPort("COM3:");
            port.SetPortSettings("4800-N-8-1-X");
            port.SetPortSettings("19200-E-7-2-P");
            Assert.Throws<ArgumentException>(delegate { port.SetPortSettings("4800-Q-8-1-X"); });
            Assert.Throws<ApplicationException>(delegate { port.SetPortSettings("4801-N-8-1-X"); });
            // A valid setting is applied again after the failures before bytes are read.
            port.SetPortSettings("4800-N-8-1-X");
            byte[] buffer = new byte[1024];
            Assert.True(Earth.Until(delegate { return port.ReadBytes(ref buffer) > 0; }));
            port.StopPort();
            receiver.Kill();
            // With no receiver on COM4 the constructor itself throws.
            Assert.Throws<ApplicationException>(delegate { new ComPort("COM4:"); });
        }
    }

    [Fact]
    public void WifiCentresOnKnownAccessPointsOrSaysWhyNot()
    {
        using (Phone phone = new Phone())
        {
            FormPocketEarth form = Earth.Open(phone);
            Map map = Earth.Map(form);
            Assert.Equal(new string[] { "There is no WiFi device." },
                Earth.Answers(delegate { Earth.Call(form, "menuWiFi_Click"); }, Earth.Ok).ToArray());
            // Each "wifi" line is an access point address and a signal level in dBm.
            phone.Set("wifi", "00:11:22:33:44:77 -50");
            Assert.Equal(new string[] { "Virtual Earth Mobile could not find your location from the access points in range." },
                Earth.Answers(delegate { Earth.Call(form, "menuWiFi_Click"); }, Earth.Ok).ToArray());
            phone.Set("wifi", "00:1A:2B:3C:4D:5E -50\n00:11:22:33:44:77 -70");
            // With one known and one unknown access point a box with a No button appears; pressing
            // No leaves the default place and zoom 11.
            Earth.Answers(delegate { Earth.Call(form, "menuWiFi_Click"); }, Press("No"));
            Assert.Equal(11, map.ZoomLevel);
            Assert.Equal(47.639611, map.Latitude);
            phone.Set("wifi", "00:1A:2B:3C:4D:5E -50\n00:1A:2B:3C:4D:5F -70");
            Assert.Empty(Earth.Answers(delegate { Earth.Call(form, "menuWiFi_Click"); }));
            // Weighted by signal: ten parts of the first to one of the second.
            Assert.Equal((47.6397 * 10 + 47.6410) / 11, map.Latitude, 5);
            Assert.Equal(15, map.ZoomLevel);
            // The scan is logged against the adapter name WLN1.
            Assert.Contains("wifi scan on WLN1", phone.Log());
            form.Close();
        }
    }
}
