/*
 * Declares the tile, map style and map input enumerations; every member has an explicit integer
 * value, so numbers stored or passed elsewhere map back to fixed members.
 */
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.Schema;
using Microsoft.WindowsMobile.Samples.Location;
using System.Net.NetworkInformation;
using Microsoft.WindowsMobile.Telephony;

namespace PocketEarth
{
    public enum TileType : int
    {
        Normal = 0,
        Stretched = 1
    }

    public enum MapStyle
    {
        Road = 0,
        Aerial = 1,
        Hybrid = 2,
        Traffic = 3
    }

    public enum MapInputMode : int
    {
        PanMap = 0,
        EnumeratePushPins = 1,
    }
}
