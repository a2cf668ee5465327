/*
 * Drives the form's find features end to end: each test opens the form on a fresh Phone, runs a
 * menu handler inside Earth.Answers and passes delegates that fill in and close each modal dialog
 * in the order the dialogs open. Address, Business and Choose build those delegates from a text or
 * an index plus the name of the dialog handler to run, so one search reads as a chain of answers.
 * Results are checked on the Map's pushpins, centre and viewport, on the texts Answers collects,
 * and on the phone's log and contacts file.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.WindowsMobile.PocketOutlook;
using PocketEarth;
using Xunit;

public class FindTests
{
    /// <summary>
    /// Answers the find-address dialog by typing the text into its address box and running the
    /// given menu handler, so one helper covers Done, Starting Location and Destination.
    /// </summary>
    static Action<Form> Address(string text, string item)
    {
        return delegate(Form dialog)
        {
            Earth.Control<TextBox>(dialog, "txtAddress").Text = text;
            Earth.Call(dialog, item);
        };
    }

    /// <summary>
    /// Always finishes with Done, which opens the results list as the next dialog; that list is
    /// handled by whatever answer follows this one in the Answers call.
    /// </summary>
    static Action<Form> Business(string business, string cityState)
    {
        return delegate(Form dialog)
        {
            Earth.Control<TextBox>(dialog, "txtBusiness").Text = business;
            Earth.Control<TextBox>(dialog, "txtAddress").Text = cityState;
            Earth.Call(dialog, "menuDone_Click");
        };
    }

    /// <summary>
    /// Answers the business results dialog by selecting the zero-based result index in its combo
    /// box before running the named handler.
    /// </summary>
    static Action<Form> Choose(int result, string item)
    {
        return delegate(Form dialog)
        {
            Earth.Control<ComboBox>(dialog, "comboBox").SelectedIndex = result;
            Earth.Call(dialog, item);
        };
    }

    /// <summary>
    /// One address search pins the place and fits the view to it, a second sets the starting
    /// location, a third shows that the dialog remembers the last address, and an unknown place
    /// reports no results.
    /// </summary>
    [Fact]
    public void FindAddressPinsAndFitsItOrSetsItAsStartOrDestination()
    {
        using (Phone phone = new Phone())
        {
            FormPocketEarth form = Earth.Open(phone);
            Map map = Earth.Map(form);
            Earth.Answers(delegate { Earth.Call(form, "menuFindAddress_Click"); },
                Address("1 Microsoft Way, Redmond, WA", "menuDone_Click"));
            // The precision argument rounds both values to six decimals before comparing, so the
            // pin must land on the geocoded point.
            Assert.Equal(47.6396, map.Pushpins[0].Latitude, 6);
            Assert.Equal(-122.1272, map.Pushpins[0].Longitude, 6);
            Assert.Equal(47.6396, map.Latitude, 3);
            double fromLat, fromLon, toLat, toLon;
            map.GetViewport(out fromLat, out fromLon, out toLat, out toLon);
            // The viewport must reach past the pin on every side: 0.001 degree of latitude each
            // way (47.6386 to 47.6406) and about 0.0028 degree of longitude each way (-122.13 to
            // -122.1244).
            Assert.True(fromLat < 47.6386 && toLat > 47.6406 && fromLon < -122.13 && toLon > -122.1244);

            Earth.Answers(delegate { Earth.Call(form, "menuFindAddress_Click"); },
                Address("Pike Place Market, Seattle", "menuStartingLocation_Click"));
            Assert.Equal(47.6095, map.StartingLocation.Latitude, 6);
            Assert.True(map.StartingLocation.IsStartingLocation);
            // The dialog opens pre-filled with the previous search, so its text is read before
            // being replaced with a new one.
            string remembered = null;
            Earth.Answers(delegate { Earth.Call(form, "menuFindAddress_Click"); }, delegate(Form dialog)
            {
                remembered = Earth.Control<TextBox>(dialog, "txtAddress").Text;
                Earth.Control<TextBox>(dialog, "txtAddress").Text = "Seattle";
                Earth.Call(dialog, "menuDestination_Click");
            });
            Assert.Equal("Pike Place Market, Seattle", remembered);
            Assert.True(map.Destination.IsDestination);

            // Earth.Ok closes the message box that Done raises; Answers also records the find
            // dialog's own title, so the test uses Contains rather than comparing the whole list.
            Assert.Contains("No search results found for Nowhere Town", Earth.Answers(
                delegate { Earth.Call(form, "menuFindAddress_Click"); }, Address("Nowhere Town", "menuDone_Click"), Earth.Ok));
            form.Close();
        }
    }

    /// <summary>
    /// A business search fills the results list; mapping one result, mapping all of them, and
    /// setting one as destination or start each change the map differently.
    /// </summary>
    [Fact]
    public void FindBusinessListsMatchesToMapOneOrAll()
    {
        using (Phone phone = new Phone())
        {
            FormPocketEarth form = Earth.Open(phone);
            Map map = Earth.Map(form);
            string[] listed = null;
            Earth.Answers(delegate { Earth.Call(form, "menuFindBusiness_Click"); }, Business("coffee", "Redmond, WA"), delegate(Form results)
            {
                ComboBox box = Earth.Control<ComboBox>(results, "comboBox");
                // GetItemText gives the strings the combo box displays, in result order.
                listed = new string[] { box.GetItemText(box.Items[0]), box.GetItemText(box.Items[1]) };
                Choose(1, "menuMapIt_Click")(results);
            });
            Assert.Equal(new string[] { "Redmond Town Center Coffee", "Marymoor Espresso" }, listed);
            // Mapping a single result zooms to level 13 and centres on it, and its lone pin is
            // drawn without a number.
            Assert.Equal(13, map.ZoomLevel);
            Assert.Equal(47.6610, map.Latitude, 6);
            Assert.False(map.Pushpins[0].DrawNumber);

            // Map All places every result, numbered from 1, so the second pin carries number 2 and
            // draws it.
            Earth.Answers(delegate { Earth.Call(form, "menuFindBusiness_Click"); }, Business("coffee", "Redmond, WA"), Choose(0, "menuMapAll_Click"));
            Assert.Equal(2, map.Pushpins.Length);
            Assert.Equal(2, map.Pushpins[1].Number);
            Assert.True(map.Pushpins[1].DrawNumber);
            Earth.Answers(delegate { Earth.Call(form, "menuFindBusiness_Click"); }, Business("coffee", "Redmond, WA"), Choose(1, "menuDestination_Click"));
            Assert.Equal("Marymoor Espresso", map.Destination.Text);

            // An empty City, State searches the visible map: now around Marymoor, at zoom 13.
            Earth.Answers(delegate { Earth.Call(form, "menuFindBusiness_Click"); }, Business("espresso", ""), Choose(0, "menuStartingLocation_Click"));
            Assert.Equal("Marymoor Espresso", map.StartingLocation.Text);
            // The "no matches" message names the business when the city is found and the city when
            // it is not, as the pizza and Nowhere Town cases show.
            Assert.Contains("No matches were found for pizza.", Earth.Answers(
                delegate { Earth.Call(form, "menuFindBusiness_Click"); }, Business("pizza", "Redmond, WA"), Earth.Ok));
            Assert.Contains("No matches were found for Nowhere Town.", Earth.Answers(
                delegate { Earth.Call(form, "menuFindBusiness_Click"); }, Business("pizza", "Nowhere Town"), Earth.Ok));
            form.Close();
        }
    }

    /// <summary>
    /// All three result actions run from inside the results dialog; the Add to Contacts message box
    /// opens nested and is closed by the third answer before Cancel closes the list.
    /// </summary>
    [Fact]
    public void SearchResultsLaunchCallAndAddToContacts()
    {
        using (Phone phone = new Phone())
        {
            FormPocketEarth form = Earth.Open(phone);
            System.Collections.Generic.List<string> texts = Earth.Answers(delegate { Earth.Call(form, "menuFindBusiness_Click"); },
                Business("coffee", "Redmond, WA"), delegate(Form results)
                {
                    Earth.Call(results, "menuSearchForMoreInfo_Click");
                    Earth.Call(results, "menuPhoneCall_Click");
                    Earth.Call(results, "menuAddToContacts_Click");
                    Earth.Call(results, "menuCancel_Click");
                }, Earth.Ok);
            Assert.Contains("Redmond Town Center Coffee has been added to Contacts.", texts);
            // The search query is the quoted business name OR the quoted street, URL-encoded, so
            // %28 is "(", %22 a quote and + a space.
            Assert.Contains("process launched: iexplore.exe http://search.msn.com/results.aspx?q=%28%22Redmond+Town+Center+Coffee%22+OR+%2216495+NE+74th+St%22%29", phone.Log());
            Assert.Contains("number dialled: (425) 555-0101", phone.Log());
            // The contacts file holds each saved field as a Name=Value line, which is what these
            // Contains checks match.
            string contact = File.ReadAllText(Path.Combine(phone.Folder, "contacts.txt"));
            Assert.Contains("CompanyName=Redmond Town Center Coffee", contact);
            Assert.Contains("BusinessAddressStreet=16495 NE 74th St", contact);
            Assert.Contains("BusinessAddressCity=Redmond", contact);
            Assert.Contains("BusinessAddressState=WA", contact);
            Assert.Contains("BusinessAddressPostalCode=98052", contact);

            // a business known by its city and state alone
            NumberedPushPin pin = new NumberedPushPin(1, "Lake Cafe", System.Drawing.Color.Red, 47.68, -122.21, true);
            // This address has no street, only "City, ST ZIP", and must still split into city and
            // postal code.
            pin.Address = "Kirkland, WA 98033";
            // The results form is built straight from one pin, without running a search.
            FormBusinessSearchResults one = new FormBusinessSearchResults(new NumberedPushPin[] { pin });
            one.Show();
            Assert.Contains("Lake Cafe has been added to Contacts.", Earth.Answers(delegate { Earth.Call(one, "menuAddToContacts_Click"); }, Earth.Ok));
            contact = File.ReadAllText(Path.Combine(phone.Folder, "contacts.txt"));
            Assert.Contains("BusinessAddressCity=Kirkland", contact);
            Assert.Contains("BusinessAddressPostalCode=98033", contact);
            one.Close();
            form.Close();
        }
    }

    /// <summary>
    /// Picks the row at the given index in the contact chooser and confirms it.
    /// </summary>
    static void Select(Form chooser, int index)
    {
        Earth.Control<ListBox>(chooser, "m_list").SelectedIndex = index;
        Earth.Call(chooser, "menuSelect_Click");
    }

    /// <summary>
    /// Three contacts are saved before the form opens: one with both home and business addresses,
    /// one with business only, one with none.
    /// </summary>
    [Fact]
    public void FindContactPinsItsHomeElseItsBusinessAddress()
    {
        using (Phone phone = new Phone())
        {
            Contact both = new Contact();
            both.FileAs = "Ann";
            both.HomeAddressStreet = "400 Broad St";
            both.HomeAddressCity = "Seattle";
            both.BusinessAddressStreet = "1 Microsoft Way";
            both.BusinessAddressCity = "Redmond";
            both.Update();
            Contact work = new Contact();
            work.FileAs = "Bob";
            work.BusinessAddressStreet = "1 Microsoft Way";
            work.BusinessAddressCity = "Redmond";
            work.BusinessAddressState = "WA";
            work.Update();
            Contact none = new Contact();
            none.FileAs = "Cy";
            none.Update();

            FormPocketEarth form = Earth.Open(phone);
            Map map = Earth.Map(form);
            Earth.Answers(delegate { Earth.Call(form, "menuFindContact_Click"); }, delegate(Form chooser) { Select(chooser, 0); });
            // Ann has both addresses, and the home street wins.
            Assert.Equal("Ann", map.Pushpins[0].Text);
            Assert.Equal("400 Broad St", map.Pushpins[0].Address);
            Assert.Equal(47.62025, map.Pushpins[0].Latitude, 6);
            Earth.Answers(delegate { Earth.Call(form, "menuFindContact_Click"); }, delegate(Form chooser) { Select(chooser, 1); });
            // Bob's business address is the one geocoded in the first address test, hence the same
            // latitude; contact pins are purple.
            Assert.Equal(47.6396, map.Pushpins[0].Latitude, 6);
            Assert.Equal(System.Drawing.Color.Purple, map.Pushpins[0].Color);
            // Selecting Cy shows a message instead of placing a pin, closed by Earth.Ok.
            Assert.Contains("Cy does not have an address.", Earth.Answers(
                delegate { Earth.Call(form, "menuFindContact_Click"); }, delegate(Form chooser) { Select(chooser, 2); }, Earth.Ok));
            form.Close();
        }
    }

    /// <summary>
    /// The menu popup handler sets Clear Pushpins' Enabled flag from whether any pins exist; number
    /// keys and arrows move the pin popup.
    /// </summary>
    [Fact]
    public void PinsPopUpByNumberAndClearPushpins()
    {
        using (Phone phone = new Phone())
        {
            FormPocketEarth form = Earth.Open(phone);
            Map map = Earth.Map(form);
            MenuItem clear = Earth.Control<MenuItem>(form, "menuClearPushpins");
            Earth.Call(form, "menuMenu_Popup");
            Assert.False(clear.Enabled);
            Earth.Answers(delegate { Earth.Call(form, "menuFindBusiness_Click"); }, Business("coffee", "Redmond, WA"), Choose(0, "menuMapAll_Click"));
            // The popped-up pin is stored as a zero-based index, so key 2 gives 1; with two pins,
            // Right wraps from 1 to 0 and Left wraps back to 1.
            Earth.Key(form, Keys.D2);
            Assert.Equal(1, Phone.Field(map, "m_poppedUp"));
            Earth.Key(form, Keys.Right);
            Assert.Equal(0, Phone.Field(map, "m_poppedUp"));
            Earth.Key(form, Keys.Left);
            Assert.Equal(1, Phone.Field(map, "m_poppedUp"));
            form.Refresh();
            Earth.Call(form, "menuMenu_Popup");
            Assert.True(clear.Enabled);
            Earth.Call(form, "menuClearPushpins_Click");
            // Clearing leaves Pushpins null, not an empty array.
            Assert.Null(map.Pushpins);
            form.Close();
        }
    }

    /// <summary>
    /// The address box is emptied and focused first, so Paste fills it with the clipboard text, and
    /// the popup must enable Paste while the clipboard has text.
    /// </summary>
    [Fact]
    public void PastePutsTheClipboardTextInTheField()
    {
        using (Phone phone = new Phone())
        {
            FormPocketEarth form = Earth.Open(phone);
            Clipboard.SetText("Portland, OR");
            bool enabled = false;
            Earth.Answers(delegate { Earth.Call(form, "menuFindAddress_Click"); }, delegate(Form dialog)
            {
                Earth.Control<TextBox>(dialog, "txtAddress").Text = "";
                Earth.Control<TextBox>(dialog, "txtAddress").Focus();
                Earth.Call(dialog, "menuMenu_Popup");
                enabled = Earth.Control<MenuItem>(dialog, "menuPaste").Enabled;
                Earth.Call(dialog, "menuPaste_Click");
                Earth.Call(dialog, "menuDone_Click");
            });
            Assert.True(enabled);
            // Only two decimals are compared for the pasted city's latitude.
            Assert.Equal(45.54, Earth.Map(form).Pushpins[0].Latitude, 2);
            form.Close();
        }
    }
}
