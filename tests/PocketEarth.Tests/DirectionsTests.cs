/*
 * Checks driving directions end to end on the opened map form: menu handlers are called by name,
 * arrow keys move the map between setting the start and the destination, and the Directions object
 * kept on the Map is inspected. StartAndDestination gives most tests a route whose destination
 * lies away from the start, while other tests set both ends at one place or read the mail logged
 * by the phone. Waypoint decoding is reached through reflection on its private static method.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using PocketEarth;
using Xunit;

public class DirectionsTests
{
    /// <summary>The start at the map's centre, the destination two quarter screens east and one north.</summary>
    static FormPocketEarth StartAndDestination(Phone phone)
    {
        FormPocketEarth form = Earth.Open(phone);
        Earth.Call(form, "menuStartingLocation_Click");
        Earth.Key(form, Keys.Right);
        Earth.Key(form, Keys.Right);
        Earth.Key(form, Keys.Up);
        // Both menu items take the map's centre, so the start is the opening centre and the
        // destination the centre after the key moves.
        Earth.Call(form, "menuDestination_Click");
        return form;
    }

    [Fact]
    public void DirectionsOnTheMapNumberTheSteps()
    {
        using (Phone phone = new Phone())
        {
            FormPocketEarth form = StartAndDestination(phone);
            Map map = Earth.Map(form);
            Earth.Call(form, "menuGetDirectionsOnMap_Click");
            Directions directions = map.Directions;
            Assert.Equal(map.StartingLocation.Latitude, directions.StartLatitude, 6);
            Assert.Equal(map.Destination.Longitude, directions.EndLongitude, 6);
            // Three pins, one a step from depart to arrive; the first pin's text also carries the
            // route's total time and distance.
            Assert.Equal(3, directions.PushPins.Length);
            Assert.Equal("Depart north along the meridian (" + directions.Instructions[0].Distance + "mi) Total:" +
                directions.Time + " " + directions.Distance + "mi", directions.PushPins[0].Text);
            Assert.Equal("Arrive at your destination", directions.PushPins[2].Text);
            Assert.Equal(9, directions.WaypointLatitudes.Length);
            Assert.Equal(map.Destination.Latitude, directions.WaypointLatitudes[8], 6);
            // Pressing 3 pops up the third pin, held in m_poppedUp as index 2; Refresh then paints
            // the map with it open.
            Earth.Key(form, Keys.D3);
            Assert.Equal(2, Phone.Field(map, "m_poppedUp"));
            form.Refresh();
            form.Close();
        }
    }

    [Fact]
    public void ReverseDirectionsRunFromTheDestination()
    {
        using (Phone phone = new Phone())
        {
            FormPocketEarth form = StartAndDestination(phone);
            Map map = Earth.Map(form);
            // Reverse directions swap the ends, so the route starts at the destination and, with
            // the destination to the north, departs south.
            Earth.Call(form, "menuGetReverseDirectionsOnMap_Click");
            Assert.Equal(map.Destination.Latitude, map.Directions.StartLatitude, 6);
            Assert.Equal(map.StartingLocation.Longitude, map.Directions.EndLongitude, 6);
            Assert.StartsWith("Depart south", map.Directions.Instructions[0].Text);
            form.Close();
        }
    }

    [Fact]
    public void WrittenDirectionsComposeAMail()
    {
        using (Phone phone = new Phone())
        {
            FormPocketEarth form = StartAndDestination(phone);
            Map map = Earth.Map(form);
            Earth.Call(form, "menuGetWrittenDirections_Click");
            Earth.Call(form, "menuGetWrittenReverseDirections_Click");
            // Written directions go to a mail and not to the map, so Directions stays null; each
            // mail is logged on one line with its line breaks as \n, which the expected text
            // matches.
            Assert.Null(map.Directions);
            string log = string.Join("\n", phone.Log());
            string start = map.StartingLocation.ToString(), end = map.Destination.ToString();
            Assert.Contains("mail composed in ActiveSync to (nobody yet), subject: Directions from " + start + " to " + end +
                ", body: From: " + start + "\\nTo: " + end, log);
            Assert.Contains("\\n1. Depart north along the meridian (", log);
            Assert.Contains("\\n3. Arrive at your destination (0 mi)", log);
            Assert.Contains("subject: Directions from " + end + " to " + start, log);
            form.Close();
        }
    }

    [Fact]
    public void ViewStartingLocationAndDestinationOnceSet()
    {
        using (Phone phone = new Phone())
        {
            FormPocketEarth form = Earth.Open(phone);
            Map map = Earth.Map(form);
            MenuItem viewStart = Earth.Control<MenuItem>(form, "menuViewStartingLocation");
            MenuItem viewDestination = Earth.Control<MenuItem>(form, "menuViewDestination");
            // The popup handler sets which view items are enabled, so it is called again after the
            // start is set.
            Earth.Call(form, "menuDrivingDirections_Popup");
            Assert.False(viewStart.Enabled);
            Assert.False(viewDestination.Enabled);
            Earth.Call(form, "menuStartingLocation_Click");
            Earth.Key(form, Keys.Down);
            Earth.Call(form, "menuDrivingDirections_Popup");
            Assert.True(viewStart.Enabled);
            Assert.False(viewDestination.Enabled);
            Earth.Call(form, "menuDestination_Click");
            Earth.Key(form, Keys.Down);
            // The start was set at the opening centre before Down moved the map, so viewing it
            // returns the map to that latitude.
            Earth.Call(form, "menuViewStartingLocation_Click");
            Assert.Equal(47.639611, map.Latitude, 6);
            Earth.Call(form, "menuViewDestination_Click");
            Assert.Equal(map.Destination.Latitude, map.Latitude, 6);
            form.Close();
        }
    }

    [Fact]
    public void MissingEndsAndFailedRequestsAreShown()
    {
        using (Phone phone = new Phone())
        {
            FormPocketEarth form = Earth.Open(phone);
            Assert.Equal(new string[] { "You have not set a starting location." },
                Earth.Answers(delegate { Earth.Call(form, "menuGetDirectionsOnMap_Click"); }, Earth.Ok).ToArray());
            Earth.Call(form, "menuStartingLocation_Click");
            Assert.Equal(new string[] { "You have not set a destination." },
                Earth.Answers(delegate { Earth.Call(form, "menuGetDirectionsOnMap_Click"); }, Earth.Ok).ToArray());
            Earth.Call(form, "menuDestination_Click");
            Assert.Equal(new string[] { "No route was found: the start and the destination are the same place." },
                Earth.Answers(delegate { Earth.Call(form, "menuGetDirectionsOnMap_Click"); }, Earth.Ok).ToArray());
            Assert.Null(Earth.Map(form).Directions);
            form.Close();
        }
    }

    [Fact]
    public void KilometersChangeTheNextDirectionsUnits()
    {
        using (Phone phone = new Phone())
        {
            FormPocketEarth form = StartAndDestination(phone);
            Earth.Call(form, "menuGetDirectionsOnMap_Click");
            Assert.Equal("mi", Earth.Map(form).Directions.Units);
            double miles = Earth.Map(form).Directions.Distance;
            Earth.Answers(delegate { Earth.Call(form, "menuMilesKilometers_Click"); }, delegate(Form dialog)
            {
                Earth.Control<ComboBox>(dialog, "cmbUnits").SelectedItem = "Kilometers";
                Earth.Call(dialog, "menuDone_Click");
            });
            Earth.Call(form, "menuGetDirectionsOnMap_Click");
            Assert.Equal("km", Earth.Map(form).Directions.Units);
            // After choosing kilometres the next route's distance is the miles figure times
            // 1.609344, compared to whole units, and the route request carries units=k.
            Assert.Equal(miles * 1.609344, Earth.Map(form).Directions.Distance, 0);
            Assert.Contains("&units=k", Earth.Requests());
            form.Close();
        }
    }

    static double[] Decode(string encoded)
    {
        // DecodeCoordinatesString is private and static, so it is called through reflection with
        // no instance.
        return (double[])typeof(Directions).GetMethod("DecodeCoordinatesString", BindingFlags.Static | BindingFlags.NonPublic)
            .Invoke(null, new object[] { encoded });
    }

    /// <summary>
    /// Each value is four bytes in millionths of a degree, the top bit its sign: 0x0F4240 is
    /// 1000000, so 1.0, and with 0x80 in front it is -1.0.
    /// </summary>
    [Fact]
    public void WaypointsDecodeSignsAndEscapes()
    {
        // 0x80 0x0F 0x42 0x40 is -1.0; 0x00 0x27 0x5C 0x78 is 2579576 millionths, its bytes a
        // quote, a backslash and an x, sent escaped.
        Assert.Equal(new double[] { -1.0, 2.579576 }, Decode("\\x80\\x0FB@\\x00\\'\\\\\\x78"));
        // An incomplete number at the end is dropped.
        Assert.Equal(new double[] { 1.0 }, Decode("\\x00\\x0FB@\\x00\\x0F"));

        // A start at 47.602727 (0x02D65C27) sends a backslash byte and then a quote byte.
        using (Phone phone = new Phone())
        {
            // Opening at 47.602727 puts the start where its latitude bytes must be escaped; moving
            // only east keeps the latitude, so the last waypoint's latitude and the first
            // waypoint's longitude must come back unchanged.
            FormPocketEarth form = Earth.Open(phone, "geo:47.602727,-122.3321");
            Earth.Call(form, "menuStartingLocation_Click");
            Earth.Key(form, Keys.Right);
            Earth.Call(form, "menuDestination_Click");
            Earth.Call(form, "menuGetDirectionsOnMap_Click");
            Assert.Equal(new double[] { 47.602727, -122.3321 }, new double[] { Earth.Map(form).Directions.WaypointLatitudes[8], Earth.Map(form).Directions.WaypointLongitudes[0] });
            form.Close();
        }
    }

    [Fact]
    public void RouteForZoomLevelTakesTheGeneralisedLineFromItsZoomUp()
    {
        using (Phone phone = new Phone())
        {
            FormPocketEarth form = StartAndDestination(phone);
            Earth.Call(form, "menuGetDirectionsOnMap_Click");
            Directions directions = Earth.Map(form).Directions;
            // Routes for zoom 14 (every waypoint) and zoom 9 (ends and corner).
            Assert.Equal(10, directions.RouteForZoomLevel(17).WaypointIndices.Count);
            Assert.Equal(10, directions.RouteForZoomLevel(10).WaypointIndices.Count);
            Assert.Equal(3, directions.RouteForZoomLevel(9).WaypointIndices.Count);
            Assert.Null(directions.RouteForZoomLevel(8));
            form.Close();
        }
    }
}
