/*
 * Tests the contact search by distance. Users are placed either by writing coordinates straight
 * into TestHost.Store with At, or by registering through the app at the phone's position with
 * Register. A signed-in user then opens Search Contact, and the list is checked for who is in
 * range, their order and distance text, recent activity, scheduled deletion, the saved unit, and
 * invites. OpenSearch stores an optional unit after login and before opening the page, so the page
 * reads it on load.
 */
using Stubs.Device;
using Stubs.Server;
using Xunit;

namespace LORNEZA.Tests;

public class NearbySearchTests
{

    /// <summary>
    /// The four fields are set under a lock on the store, so other code locking it never sees them
    /// half-written.
    /// </summary>
    private static User At(string name, double latitude, double longitude, double hoursAgo, string ip)
    {
        var user = TestHost.NewUser(name);
        lock (TestHost.Store)
        {
            (user.Latitude, user.Longitude, user.LastSeen, user.LastIp) = (latitude, longitude, DateTime.UtcNow.AddHours(-hoursAgo), ip);
        }
        return user;
    }

    private static async Task<Screen> OpenSearch(User me, DistanceUnit? saved = null)
    {
        var screen = await TestHost.LogIn(me);
        // Set after login, since the page must read the unit when it opens.
        if (saved is { } unit) SettingsService.DistanceUnit = unit;
        screen.Tap("Contacts");
        await screen.WaitForPage<Contacts>();
        screen.Tap("Options");
        (await screen.WaitForDialog()).Answer("Search Contact");
        await screen.WaitForPage<SearchContactsPage>();
        return screen;
    }

    [Fact]
    public async Task Search_lists_users_within_the_picked_distance_in_its_unit_and_invites_through_the_hub()
    {
        // Seen from the searcher, Near is about 2.8 km away, Mid about 7 km and Far about 31 km.
        // The starting range shows the first two but not the third.
        var near = At("Near", -33.90, 18.42, 0, "198.51.100.7");
        At("Mid", -33.98, 18.46, 3, "198.51.100.8");
        At("Far", -34.20, 18.42, 0, "198.51.100.9");
        var me = At("Searcher", -33.9249, 18.4241, 0, "127.0.0.1");
        var screen = await OpenSearch(me);
        await screen.WaitForText("2 found");
        var shown = screen.Render();
        Assert.True(shown.IndexOf("Near Nkosi") < shown.IndexOf("Mid Nkosi"));
        Assert.Contains("2.8 km", shown);
        Assert.DoesNotContain("Far Nkosi", shown);
        // With no unit saved, opening search stores Kilometers in Preferences.
        Assert.Equal((int)DistanceUnit.Kilometers, Preferences.Get("DistanceUnit", -1));

        // The switch narrows the search so that Mid, last seen three hours ago, drops out.
        Screen.Toggle(screen.FindAll<Switch>().Single());
        screen.Tap("Search Nearby");
        await screen.WaitForText("1 found");
        Assert.DoesNotContain("Mid Nkosi", screen.Render());

        // The invite must reach the other user's Requests page.
        screen.Tap(screen.Find("Invite", "Near Nkosi"));
        await screen.WaitForText("Invited");
        screen = await TestHost.LogIn(near);
        screen.Tap("Contacts");
        await screen.WaitForPage<Contacts>();
        screen.Tap("Options");
        (await screen.WaitForDialog()).Answer("Requests");
        await screen.WaitForText("Searcher Nkosi");
    }

    /// <summary>Registers through the app where the phone is, as a person does.</summary>
    private static async Task<User> Register(string name, double latitude, double longitude)
    {
        // The location is set before launch so the new account records where it registered.
        Phone.Location = new Location(latitude, longitude);
        var screen = TestHost.Launch();
        // NextId keeps the email and phone unique across registrations. D7 pads it to seven
        // digits, giving a ten-digit number, for example n = 42 gives 0830000042.
        var n = TestHost.Store.NextId();
        screen.Tap("Create Account");
        screen.Type("Name", name);
        screen.Type("Surname", "Nkosi");
        screen.Type("Email", $"{name}{n}@mail.example");
        screen.Type("Phone Number", $"083{n:D7}");
        screen.Type("Password", "secret1");
        screen.Tap("Send Verification Code");
        await screen.WaitForPage<VerificationPage>();
        // The verification code is read from the stub mail sent to this address.
        screen.Type("Verification Code", TestHost.LastCode($"{name}{n}@mail.example"));
        screen.Tap("Verify");
        (await screen.WaitForDialog()).Answer("OK");
        return TestHost.Store.Users.Single(u => u.Email == $"{name}{n}@mail.example");
    }

    [Fact]
    public async Task Registered_users_are_found_by_where_they_registered_and_show_when_last_seen()
    {
        var stellenbosch = await Register("Bongani", -33.93, 18.86);
        var capeTown = await Register("Amahle", -33.92, 18.42);
        await TestHost.LogIn(stellenbosch);
        // Waits for the login to record LastSeen, which the "last seen 0 h ago" text relies on.
        await TestHost.Until(() => stellenbosch.LastSeen != null);

        var screen = await OpenSearch(capeTown);
        await screen.WaitForText("found");
        // The two registration points are about 40.7 km apart, so this user only shows once 50 km
        // is picked.
        Assert.DoesNotContain("Bongani Nkosi", screen.Render());
        screen.Pick("Select Distance", "50 km");
        screen.Tap("Search Nearby");
        await screen.WaitForText("Bongani Nkosi");
        Assert.Matches(@"Bongani Nkosi\n40\.\d km\nOnline · last seen 0 h ago", screen.Render());

        // A scheduled deletion hides the user from search, and clearing it brings them back.
        lock (TestHost.Store) stellenbosch.DeletionScheduledFor = DateTime.UtcNow.Date.AddDays(90);
        screen.Tap("Search Nearby");
        await screen.Until(() => !screen.Render().Contains("Bongani Nkosi"));
        lock (TestHost.Store) stellenbosch.DeletionScheduledFor = null;
        screen.Tap("Search Nearby");
        await screen.WaitForText("Bongani Nkosi");
    }

    [Fact]
    public async Task The_distance_list_follows_the_saved_unit()
    {
        var me = At("Seeker", -29.8587, 31.0218, 0, "127.0.0.1");
        At("Nearby", -29.835, 31.02, 0, "198.51.100.7");
        // Nearby lies about 2.6 km north, which is 1.6 miles; the picker lists only mile options,
        // with 5 miles selected.
        var screen = await OpenSearch(me, DistanceUnit.Miles);
        await screen.WaitForText("1 found");
        Assert.Contains("Select Distance: 5 miles ▾ (1 mile | 3 miles | 5 miles | 10 miles | 20 miles | 50 miles)", screen.Render());
        Assert.Contains("1.6 miles", screen.Render());

        await screen.Back();
        // Turtle has no distance list: the picker is empty, nothing is searched, an alert asks for
        // a distance, and the saved unit is left unchanged.
        SettingsService.DistanceUnit = DistanceUnit.Turtle;
        screen.Tap("Options");
        (await screen.WaitForDialog()).Answer("Search Contact");
        await screen.WaitForText("Please select a distance first before searching nearby.");
        Assert.Contains("Select Distance: - ▾ ()", screen.Render());
        Assert.Contains("0 found", screen.Render());
        Assert.Equal(DistanceUnit.Turtle, SettingsService.DistanceUnit);

        // The alert offers only OK, and dismissing it leaves the search page open.
        Assert.DoesNotContain("CANCEL", screen.Render());
        screen.Tap("OK");
        await screen.Until(() => !screen.Render().Contains("Please select a distance first"));
        Assert.IsType<SearchContactsPage>(screen.CurrentPage);
    }
}
