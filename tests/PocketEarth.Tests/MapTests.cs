/*
 * Exercises the map view: the start place and tile cache, a geo: start argument, zoom and pan
 * input, map styles, going to typed coordinates, options saved to the phone's registry file, help
 * pages, and saving the place on exit. Tiles come through the HTTP proxy Earth sets up, so tests
 * wait with Earth.Until for cached files or logged requests instead of asserting at once. Dialogs
 * here are answered with Phone.Answer, and the registry file in the phone folder carries settings
 * between two Earth.Open calls on the same Phone.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using PocketEarth;
using Xunit;

public class MapTests
{
    /// <summary>
    /// Tile cache folder in the phone's My Documents; the storage-card option puts it elsewhere.
    /// </summary>
    static string Cache(Phone phone)
    {
        return Path.Combine(Path.Combine(phone.Folder, "My Documents"), "VirtualEarthMobile");
    }

    [Fact]
    public void StartShowsTheDefaultPlaceAndCachesItsTiles()
    {
        using (Phone phone = new Phone())
        {
            FormPocketEarth form = Earth.Open(phone);
            Map map = Earth.Map(form);
            Assert.Equal(47.639611, map.Latitude);
            Assert.Equal(11, map.ZoomLevel);
            // The centre's tile, 329 x 714 at zoom 11, is quadkey 02123003021.
            Assert.Equal(84283, map.X);
            Assert.Equal(183032, map.Y);
            // Cached names are the style letter, the quadkey, the extension and a generation
            // suffix matching the g=15 in the request.
            string tile = Path.Combine(Cache(phone), "r02123003021.png_g15");
            Assert.True(Earth.Until(delegate { return File.Exists(tile); }));
            Assert.Contains("GET http://r1.ortho.tiles.virtualearth.net/tiles/r02123003021.png?g=15", Earth.Requests());
            // A usage-log request follows start-up, so the log is polled for it.
            Assert.True(Earth.Until(delegate { return Earth.Requests().Contains("<LogUsage"); }));
            form.Close();
        }
    }

    [Fact]
    public void GeoArgumentCentresTheMapThere()
    {
        using (Phone phone = new Phone())
        {
            FormPocketEarth form = Earth.Open(phone, "geo:47.6062,-122.3321");
            Assert.Equal(47.6062, Earth.Map(form).Latitude);
            Assert.Equal(-122.3321, Earth.Map(form).Longitude);
            form.Close();
        }
    }

    [Fact]
    public void ZoomStopsAtTheLimitsAndKeysAndDragPan()
    {
        using (Phone phone = new Phone())
        {
            FormPocketEarth form = Earth.Open(phone);
            Map map = Earth.Map(form);
            // One zoom-out by menu and one by F8 take zoom 11 to 9 while the centre longitude
            // stays put.
            Earth.Call(form, "menuZoomOut_Click");
            Earth.Key(form, Keys.F8);
            Assert.Equal(9, map.ZoomLevel);
            Assert.Equal(-122.127204, map.Longitude, 6);
            for (int i = 0; i < 30; i++)
                Earth.Key(form, Keys.F9);
            Assert.Equal(map.MaximumZoom, map.ZoomLevel);
            for (int i = 0; i < 30; i++)
                Earth.Call(form, "menuZoomOut_Click");
            Assert.Equal(1, map.ZoomLevel);
            Earth.Key(form, Keys.Enter);

            int x = map.X, y = map.Y;
            Earth.Key(form, Keys.Right);
            // An arrow key pans by a quarter of the form's width or height, and Up lowers Y.
            Assert.Equal(x + form.Size.Width / 4, map.X);
            Earth.Key(form, Keys.Up);
            Assert.Equal(y - form.Size.Height / 4, map.Y);

            x = map.X;
            y = map.Y;
            // Dragging from (100,100) to (90,120) moves the map opposite to the pointer, X +10 and
            // Y -20; a move with no button pressed does not pan.
            Earth.Call(form, "FormPocketEarth_MouseDown", new MouseEventArgs(MouseButtons.Left, 1, 100, 100, 0));
            Earth.Call(form, "FormPocketEarth_MouseMove", new MouseEventArgs(MouseButtons.Left, 0, 90, 120, 0));
            Earth.Call(form, "FormPocketEarth_MouseMove", new MouseEventArgs(MouseButtons.None, 0, 50, 50, 0));
            Assert.Equal(x + 10, map.X);
            Assert.Equal(y - 20, map.Y);
            form.Close();
        }
    }

    [Fact]
    public void EachMapTypeFetchesItsOwnTiles()
    {
        using (Phone phone = new Phone())
        {
            FormPocketEarth form = Earth.Open(phone);
            // Traffic tiles are cached as .png with no generation suffix, aerial and hybrid as
            // .jpeg with one.
            Earth.Call(form, "menuTraffic_Click");
            Assert.True(Earth.Until(delegate { return File.Exists(Path.Combine(Cache(phone), "t02123003021.png")); }));
            Earth.Call(form, "menuAerial_Click");
            Assert.True(Earth.Until(delegate { return File.Exists(Path.Combine(Cache(phone), "a02123003021.jpeg_g15")); }));
            Earth.Call(form, "menuHybrid_Click");
            Assert.True(Earth.Until(delegate { return File.Exists(Path.Combine(Cache(phone), "h02123003021.jpeg_g15")); }));
            form.Close();
        }
    }

    [Fact]
    public void GoToLatLongMovesTheMapAndCancelLeavesIt()
    {
        using (Phone phone = new Phone())
        {
            FormPocketEarth form = Earth.Open(phone);
            Phone.Answer(delegate { Earth.Call(form, "menuLatLong_Click"); }, delegate(Form dialog)
            {
                Earth.Control<TextBox>(dialog, "txtLatitude").Text = "45.5";
                Earth.Control<TextBox>(dialog, "txtLongitude").Text = "-122.25";
                // Cancel drops the typed coordinates and leaves the map centre as it was.
                Earth.Call(dialog, "menuCancel_Click");
            });
            Assert.Equal(47.639611, Earth.Map(form).Latitude);
            Phone.Answer(delegate { Earth.Call(form, "menuLatLong_Click"); }, delegate(Form dialog)
            {
                Earth.Control<TextBox>(dialog, "txtLatitude").Text = "45.5";
                Earth.Control<TextBox>(dialog, "txtLongitude").Text = "-122.25";
                Earth.Call(dialog, "menuDone_Click");
            });
            Assert.Equal(45.5, Earth.Map(form).Latitude);
            Assert.Equal(-122.25, Earth.Map(form).Longitude);
            form.Close();
        }
    }

    [Fact]
    public void OptionsAreSavedAndUsed()
    {
        using (Phone phone = new Phone())
        {
            FormPocketEarth form = Earth.Open(phone);
            Phone.Answer(delegate { Earth.Call(form, "menuMapCache_Click"); }, delegate(Form dialog)
            {
                Earth.Control<TextBox>(dialog, "txtCachedFileSize").Text = "2";
                Earth.Control<ComboBox>(dialog, "cmbStorageLocation").SelectedIndex = 1;
                Earth.Call(dialog, "menuDone_Click");
            });
            // Choosing a new baud must replace the GPS cache object, checked by reference.
            object gpsCache = Phone.Field(form, "m_gpsCache");
            Phone.Answer(delegate { Earth.Call(form, "menuGpsOptions_Click"); }, delegate(Form dialog)
            {
                Earth.Control<ComboBox>(dialog, "cmbBaud").SelectedItem = "9600";
                Earth.Call(dialog, "menuDone_Click");
            });
            Assert.NotSame(gpsCache, Phone.Field(form, "m_gpsCache"));
            Phone.Answer(delegate { Earth.Call(form, "menuMilesKilometers_Click"); }, delegate(Form dialog)
            {
                Earth.Control<ComboBox>(dialog, "cmbUnits").SelectedItem = "Kilometers";
                Earth.Call(dialog, "menuDone_Click");
            });
            // Options reach the registry file by the time the form closes; Gps stays "None"
            // because no port was picked.
            form.Close();
            string registry = File.ReadAllText(Path.Combine(phone.Folder, "registry.reg"));
            Assert.Contains("\"CacheSizeKB\"=dword:00000002", registry);
            Assert.Contains("\"Baud\"=\"9600\"", registry);
            Assert.Contains("\"Gps\"=\"None\"", registry);
            Assert.Contains("\"Units\"=\"Kilometers\"", registry);

            // The next start keeps its tiles on the storage card, within about 2 KB.
            form = Earth.Open(phone);
            string card = Path.Combine(Path.Combine(phone.Folder, "Storage Card"), "VirtualEarthMobile");
            Assert.True(Earth.Until(delegate { return Directory.Exists(card) && Directory.GetFiles(card).Length > 0; }));
            // Pumps two more seconds so further downloads would show up before the files are
            // counted.
            Phone.Pump(2000);
            Assert.True(Directory.GetFiles(card).Length < 6);
            form.Close();
        }
    }

    [Fact]
    public void AboutHelpPrivacyAndLicense()
    {
        using (Phone phone = new Phone())
        {
            FormPocketEarth form = Earth.Open(phone);
            string about = null;
            Phone.Answer(delegate { Earth.Call(form, "menuAbout_Click"); }, delegate(Form dialog)
            {
                // Name and version labels joined by a space.
                about = Earth.Control<Label>(dialog, "lblName").Text + " " + Earth.Control<Label>(dialog, "lblVersion").Text;
                Earth.Call(dialog, "menuDone_Click");
            });
            Assert.Equal("Virtual Earth Mobile Version 1.71", about);
            Earth.Call(form, "menuHelp_Click");
            Earth.Call(form, "menuPrivacy_Click");
            Earth.Call(form, "menuLicense_Click");
            string[] log = phone.Log();
            // Help pages open from the folder holding the program, with a backslash path, and the
            // log notes whether the file exists.
            string folder = Path.GetDirectoryName(typeof(FormPocketEarth).Assembly.Location);
            Assert.Contains("process launched: iexplore.exe " + folder + "\\VirtualEarthMobile.htm (file found)", log);
            Assert.Contains("process launched: iexplore.exe " + folder + "\\PrivacyPolicy.htm (file found)", log);
            Assert.Contains("process launched: iexplore.exe " + folder + "\\License.htm (file found)", log);
            form.Close();
        }
    }

    [Fact]
    public void ExitSavesThePlaceForTheNextStart()
    {
        using (Phone phone = new Phone())
        {
            FormPocketEarth form = Earth.Open(phone);
            Earth.Call(form, "menuAerial_Click");
            Earth.Key(form, Keys.F9);
            Earth.Map(form).Latitude = 40.7;
            // Exit must dispose the form and end the tile download thread within five seconds, or
            // the next start would run alongside it.
            Earth.Call(form, "menuExit_Click");
            Assert.True(form.IsDisposed);
            // TileManager.Create hands back the current instance, the one the exited form used.
            Thread download = (Thread)Phone.Field(TileManager.Create(), "m_downloadQueueThread");
            Assert.True(download.Join(5000));

            form = Earth.Open(phone);
            Assert.Equal(40.7, Earth.Map(form).Latitude);
            // Zoom 12 is the start level 11 plus one F9, restored together with the latitude and
            // the aerial style.
            Assert.Equal(12, Earth.Map(form).ZoomLevel);
            Assert.Equal(MapStyle.Aerial, Earth.Map(form).MapStyle);
            form.Close();
        }
    }
}
