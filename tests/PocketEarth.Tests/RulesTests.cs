/*
 * Checks PocketEarth's map projection, viewport fitting, tile cache eviction and registry access.
 * Each test that needs settings creates a Phone in a using block and calls Defaults before
 * building a Map, TileCache or registry key, so those read the seeded values. The projection test
 * needs neither, because it calls only static Map methods.
 */
using System;
using System.IO;
using PocketEarth;
using Xunit;

public class RulesTests
{
    /// <summary>
    /// Writes registry.reg into the phone's folder as a copy of the PocketEarth.reg found beside
    /// the test binaries, with the CacheSizeKB dword set to the given eight hex digits; Replace
    /// matches only that exact default entry text, so with any other text in the file the value
    /// stays unchanged.
    /// </summary>
    static void Defaults(Phone phone, string cacheSizeKB)
    {
        File.WriteAllText(Path.Combine(phone.Folder, "registry.reg"), File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PocketEarth.reg"))
            .Replace("\"CacheSizeKB\"=dword:000001f4", "\"CacheSizeKB\"=dword:" + cacheSizeKB));
    }

    [Fact]
    public void LatitudeAndLongitudeSurviveTheWayToPixelsAndBack()
    {
        // Round trips through pixels at zooms 11 and 17 must agree to nine decimal places, so any
        // rounding in either direction must stay far below a billionth of a degree.
        Assert.Equal(47.639611, Map.YToLatitude(Map.LatitudeToY(47.639611, 11), 11), 9);
        Assert.Equal(-122.127204, Map.XToLongitude(Map.LongitudeToX(-122.127204, 17), 17), 9);
        // The world's edges: the date line and the poles of the square map.
        Assert.Equal(0, Map.LongitudeToX(-180, 3));
        // At zoom 3 latitude -89 must land at y 2048 to six decimal places, which pins the bottom
        // edge of the square map at that level.
        Assert.Equal(2048, Map.LatitudeToY(-89, 3), 6);
    }

    [Fact]
    public void SetViewportTakesTheClosestZoomThatFitsTheBox()
    {
        using (Phone phone = new Phone())
        {
            Defaults(phone, "000001f4");
            Map map = new Map(240, 200, 0, 0, 5, MapStyle.Road, null);
            map.SetViewport(47.7132, -122.0558, 47.6298, -122.1585);
            // Zoom 11 is expected because level 12 would make the box's longitude span wider than
            // the 240 pixels that the next assertion measures.
            Assert.Equal(11, map.ZoomLevel);
            Assert.True(Map.LongitudeToX(-122.0558, 12) - Map.LongitudeToX(-122.1585, 12) > 240);
            double fromLat, fromLon, toLat, toLon;
            map.GetViewport(out fromLat, out fromLon, out toLat, out toLon);
            // The returned viewport must contain the requested box on all four sides, not merely
            // overlap it.
            Assert.True(fromLat < 47.6298 && toLat > 47.7132 && fromLon < -122.1585 && toLon > -122.0558);
            map.Close();
        }
    }

    [Fact]
    public void TheCacheDeletesTheLeastRecentlyUsedTilesBeyondItsSize()
    {
        using (Phone phone = new Phone())
        {
            // Each tile file exists on disk before InsertFile registers it under its URL, and
            // inserting in array order leaves r1 as the least recently used.
            Defaults(phone, "00000001");
            TileCache cache = new TileCache();
            string[] urls = { "http://r1.t/tiles/r1.png?g=15", "http://r1.t/tiles/r2.png?g=15", "http://r1.t/tiles/r3.png?g=15" };
            foreach (string url in urls)
            {
                File.WriteAllBytes(cache.UrlToFilename(url), new byte[400]);
                cache.InsertFile(cache.UrlToFilename(url), url);
            }
            // 1200 bytes in a 1 KB cache: the oldest went. A use makes r2 newer than r3.
            Assert.False(File.Exists(cache.UrlToFilename(urls[0])));
            bool missing;
            // LookupUrlForFile counts as a use, so r3 becomes the least recently used and the
            // fourth 400-byte tile evicts r3 instead of r2.
            Assert.NotNull(cache.LookupUrlForFile(urls[1], out missing));
            File.WriteAllBytes(cache.UrlToFilename("http://r1.t/tiles/r4.png?g=15"), new byte[400]);
            cache.InsertFile(cache.UrlToFilename("http://r1.t/tiles/r4.png?g=15"), "http://r1.t/tiles/r4.png?g=15");
            Assert.False(File.Exists(cache.UrlToFilename(urls[2])));
            Assert.True(File.Exists(cache.UrlToFilename(urls[1])));
            // An evicted URL returns null with missing set, which tells the caller to fetch it
            // again.
            Assert.Null(cache.LookupUrlForFile(urls[0], out missing));
            Assert.True(missing);

            // A file that is no picture is not drawn, and once purged it is fetched again.
            Assert.Null(cache.LookupUrl(urls[1], out missing));
            Assert.False(missing);
            cache.PurgeBadBitmaps();
            Assert.Null(cache.LookupUrl(urls[1], out missing));
            Assert.True(missing);
        }
    }

    [Fact]
    public void RegistryValuesComeBackAsTheirTypes()
    {
        using (Phone phone = new Phone())
        {
            Defaults(phone, "000001f4");
            IntPtr key = FormPocketEarth.OpenRegistryKey();
            // A dword comes back as an int (500), a string value as a string, and a name that is
            // absent as null.
            Assert.Equal(500, Registry.GetValue(key, "CacheSizeKB"));
            Assert.Equal("4800", Registry.GetValue(key, "Baud"));
            Assert.Null(Registry.GetValue(key, "Nothing"));
            // Deleting a value that is already gone must not throw.
            Registry.DeleteValue(key, "Baud");
            Registry.DeleteValue(key, "Baud");
            Assert.Null(Registry.GetValue(key, "Baud"));
            Registry.CloseKey(key);
            // A key that does not exist opens as IntPtr.Zero, and reading through a zero handle
            // returns null instead of failing.
            Assert.Equal(IntPtr.Zero, Registry.OpenKey(Registry.GetRootKey(Registry.HKey.LOCAL_MACHINE), @"ControlPanel\GPS Settings"));
            Assert.Null(Registry.GetValue(IntPtr.Zero, "CacheSizeKB"));
        }
    }
}
