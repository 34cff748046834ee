using Stubs.Device;
using Stubs.Server;
using Xunit;

namespace LORNEZA.Tests;

public class NearbySearchTests
{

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
        Assert.Equal((int)DistanceUnit.Kilometers, Preferences.Get("DistanceUnit", -1));

        Screen.Toggle(screen.FindAll<Switch>().Single());
        screen.Tap("Search Nearby");
        await screen.WaitForText("1 found");
        Assert.DoesNotContain("Mid Nkosi", screen.Render());

        screen.Tap(screen.Find("Invite", "Near Nkosi"));
        await screen.WaitForText("Invited");
        screen = await TestHost.LogIn(near);
        screen.Tap("Contacts");
        await screen.WaitForPage<Contacts>();
        screen.Tap("Options");
        (await screen.WaitForDialog()).Answer("Requests");
        await screen.WaitForText("Searcher Nkosi");
    }

    [Fact]
    public async Task The_distance_list_follows_the_saved_unit()
    {
        var me = At("Seeker", -29.8587, 31.0218, 0, "127.0.0.1");
        At("Nearby", -29.835, 31.02, 0, "198.51.100.7");
        var screen = await OpenSearch(me, DistanceUnit.Miles);
        await screen.WaitForText("1 found");
        Assert.Contains("Select Distance: 5 miles ▾ (1 mile | 3 miles | 5 miles | 10 miles | 20 miles | 50 miles)", screen.Render());
        Assert.Contains("1.6 miles", screen.Render());

        await screen.Back();
        SettingsService.DistanceUnit = DistanceUnit.Turtle;
        screen.Tap("Options");
        (await screen.WaitForDialog()).Answer("Search Contact");
        await screen.WaitForText("Please select a distance first before searching nearby.");
        Assert.Contains("Select Distance: - ▾ ()", screen.Render());
        Assert.Contains("0 found", screen.Render());
        Assert.Equal(DistanceUnit.Turtle, SettingsService.DistanceUnit);
    }
}
