/*
 * Estimates the device position from nearby wireless access points. TryGetLocation picks a
 * wireless adapter and starts a scan; after a pause, QueryAccessPoints reads each access point's
 * hardware address and signal strength and sends them in one HTTPS request. It then parses
 * latitude, longitude and zoom from script text in the reply into fields exposed by read-only
 * properties. Each path that returns false first shows a message box.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Security.Cryptography.X509Certificates;
using Microsoft.WindowsMobile.Utilities;

namespace PocketEarth
{
    public class WifiLocator
    {
        double m_latitude;
        double m_longitude;
        int m_zoom;

        /// <summary>
        /// Fills the buffer with adapter names, at most nCharsMax characters; TryGetLocation splits
        /// the text on tabs and ignores the return value.
        /// </summary>
        [DllImport("GetRSSI.dll")]
        static extern int GetEthernetAdapterNames(
            [Out] StringBuilder ethernetAdapterNames,
            int nCharsMax);

        [DllImport("GetRSSI.dll")]
        static extern int Trigger(string deviceName);

        /// <summary>
        /// Sets nAPs to the count found and writes six ints per access point into macAddressArray
        /// and one signal value each into rssiArray; a zero return is treated as failure.
        /// </summary>
        [DllImport("GetRSSI.dll")]
        static extern int GetRSSI(
            string deviceName,
            out int nAPs,
            int nAPsMax,
            int[] macAddressArray,
            int[] rssiArray);

        public double Latitude
        {
            get { return m_latitude; }
        }

        public double Longitude
        {
            get { return m_longitude; }
        }

        public int Zoom
        {
            get { return m_zoom; }
        }

        public WifiLocator()
        {
        }

        public bool TryGetLocation()
        {
            string wifiDeviceName = null;

            StringBuilder names = new StringBuilder(256);
            GetEthernetAdapterNames(names, 256);
            if (names.Length == 0)
            {
                MessageBox.Show("There is no WiFi device.", "Virtual Earth Mobile");
                return false;
            }

            // Choice order: the first name containing "WLN"; else the first list entry unless it
            // contains "RNDIS"; else none. "RNDIS1\tWLN1" picks "WLN1", while "RNDIS1\tETH1" picks
            // nothing because only the first entry is a fallback.
            string[] wifiDeviceNames = names.ToString().Split('\t');
            foreach (string s in wifiDeviceNames)
            {
                if (s.IndexOf("WLN") != -1)
                {
                    wifiDeviceName = s;
                    break;
                }
            }
            if (wifiDeviceName == null && wifiDeviceNames[0].IndexOf("RNDIS") == -1)
            {
                wifiDeviceName = wifiDeviceNames[0];
            }
            if (wifiDeviceName == null)
            {
                MessageBox.Show("Could not find a WiFi device.", "Virtual Earth Mobile");
                return false;
            }

            // The scan results are read only after a fixed three-second pause following Trigger.
            Trigger(wifiDeviceName);
            Thread.Sleep(3000);
            return QueryAccessPoints(wifiDeviceName);
        }

        bool QueryAccessPoints(string wifiDeviceName)
        {
            int i;

            //scan up to 20 access points
            int maxAPsToScan = 20;

            // Access point i occupies indexes 6*i through 6*i+5, one int per address byte, so 20
            // access points need 120 entries.
            int[] macaddresses = new int[maxAPsToScan * 6];
            int[] rssias = new int[maxAPsToScan];
            int numberOfAccessPoints;

            StringBuilder builder = new StringBuilder(256);

            if (GetRSSI(wifiDeviceName, out numberOfAccessPoints, maxAPsToScan, macaddresses, rssias) == 0)
            {
                MessageBox.Show("Could not find any wireless access points.  Check if your WiFi is turned off.");
                return false;
            }

            // Each access point becomes colon-separated hex bytes, "^^" and its signal value, with
            // "|" only between points, e.g. 00:1A:2B:3C:4D:5E^^-60|00:11:22:33:44:55^^-72.
            builder.Append("https://local.live.com/locate.ashx?mkt=en-us" +
                           "&pos=");
            for (i = 0; i < numberOfAccessPoints; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    builder.Append(macaddresses[6 * i + j].ToString("X2"));
                    builder.Append(':');
                }
                builder.Append((macaddresses[6 * i + 5]).ToString("X2"));
                builder.Append("^^");
                builder.Append(rssias[i]);
                if (i < numberOfAccessPoints - 1)
                {
                    builder.Append('|');
                }
            }

            // Sets a process-wide policy before the request is created, so it also applies to any
            // later requests in the process.
            ServicePointManager.CertificatePolicy = new AcceptCertificatePolicy();
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(builder.ToString());
            string html;
            try
            {
                // A WebException ends the attempt after two message boxes; other exception types
                // are not caught here.
                html = VirtualEarthServer.GetWebRequestResults(req);
            }
            catch (WebException x)
            {
                MessageBox.Show(x.Message);
                MessageBox.Show("Could not get WiFi location information from the server.",
                    "Virtual Earth Mobile");
                return false;
            }

            // Matches a call such as SetAutoLocateViewport(47.6, -122.3, 14, 1, "text"); each
            // argument is captured as non-space text, and the quoted message may be empty.
            Regex re = new Regex(
                @"SetAutoLocateViewport\((?<lat>\S+), (?<long>\S+), (?<zoom>\S+), (?<pin>\S+), \""(?<message>.*)\""\);");

            Match m = re.Match(html);
            if (!m.Success)
            {
                // When no viewport call is found, a ShowMessage("...") text is shown if present,
                // otherwise the raw reply; both paths return false.
                re = new Regex(
                    @"ShowMessage\(""(?<message>.*)""\);");
                m = re.Match(html);
                if (m.Success)
                {
                    MessageBox.Show(m.Groups["message"].Value.Replace("%1", "Virtual Earth Mobile"),
                        "Virtual Earth Mobile");
                }
                else
                {
                    MessageBox.Show("The WiFi information was not in the expected format: " + html, 
                            "Virtual Earth Mobile");
                }
                return false;
            }
            // A non-empty server message is shown but does not block the result; "%1" is replaced
            // by the application title.
            Capture msgc = m.Groups["message"];
            if (msgc.Length > 0)
            {
                MessageBox.Show(msgc.Value.Replace("%1", "Virtual Earth Mobile"), "Virtual Earth Mobile");
            }

            // The fields are set before the zoom check, so a later No answer returns false with
            // these new values still in place.
            m_latitude = Utility.ParseDouble(m.Groups["lat"].Value);
            m_longitude = Utility.ParseDouble(m.Groups["long"].Value);
            m_zoom = int.Parse(m.Groups["zoom"].Value);
            // Below zoom 12 the user is asked, with No as the default button; zoom 14 from the
            // sample reply skips the question.
            if (m_zoom < 12)
            {
                DialogResult res = MessageBox.Show(
                    "Your location could only be determined very approximately.  " +
                    "Do you want to show the approximate location?", "Virtual Earth Mobile",
                    MessageBoxButtons.YesNo, MessageBoxIcon.None, MessageBoxDefaultButton.Button2);
                if (res == DialogResult.No)
                {
                    return false;
                }
            }

            return true;
        }
    }

    public class AcceptCertificatePolicy : ICertificatePolicy
    {
        public bool CheckValidationResult(ServicePoint sp, X509Certificate cert,
            WebRequest req, int problem)
        {
            // A nonzero problem code rejects the certificate and makes the request fail.
            return problem == 0;
        }
    }
}
