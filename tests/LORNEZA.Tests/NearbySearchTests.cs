using Stubs.Device;
using Stubs.Server;
using Xunit;

namespace LORNEZA.Tests;

public class NearbySearchTests
{
    private class ShowApp(Page page) : Application
    {
        protected override Window CreateWindow(IActivationState activationState) => new(new NavigationPage(page));
    }

    private static Screen Show(Page page) => new((Window)((IApplication)new ShowApp(page)).CreateWindow(null));

    private static User At(string name, double latitude, double longitude, double hoursAgo, string ip)
    {
        var user = TestHost.NewUser(name);
        lock (TestHost.Store)
        {
            (user.Latitude, user.Longitude, user.LastSeen, user.LastIp) = (latitude, longitude, DateTime.UtcNow.AddHours(-hoursAgo), ip);
        }
        return user;
    }

    [Fact]
    public async Task Search_lists_users_within_the_picked_distance_in_its_unit_and_invites_through_the_hub()
    {
        var near = At("Near", -33.90, 18.42, 0, "198.51.100.7");
        At("Mid", -33.98, 18.46, 3, "198.51.100.8");
        At("Far", -34.20, 18.42, 0, "198.51.100.9");
        var me = At("Searcher", -33.9249, 18.4241, 0, "127.0.0.1");
        Preferences.Set("LoggedInUsersId", me.Id);
        Preferences.Remove("DistanceUnit");

        var screen = Show(new SearchContactsPage(new Users { Id = me.Id }));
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
        Preferences.Set("LoggedInUsersId", near.Id);
        await Show(new ChatRequestsPage()).WaitForText("Searcher Nkosi");
    }

    [Fact]
    public async Task The_distance_list_follows_the_saved_unit()
    {
        var me = At("Seeker", -29.8587, 31.0218, 0, "127.0.0.1");
        At("Nearby", -29.835, 31.02, 0, "198.51.100.7");
        Preferences.Set("LoggedInUsersId", me.Id);

        SettingsService.DistanceUnit = DistanceUnit.Miles;
        var screen = Show(new SearchContactsPage(new Users { Id = me.Id }));
        await screen.WaitForText("1 found");
        Assert.Contains("Select Distance: 5 miles ▾ (1 mile | 3 miles | 5 miles | 10 miles | 20 miles | 50 miles)", screen.Render());
        Assert.Contains("1.6 miles", screen.Render());

        SettingsService.DistanceUnit = DistanceUnit.Turtle;
        screen = Show(new SearchContactsPage(new Users { Id = me.Id }));
        await screen.WaitForText("Please select a distance first before searching nearby.");
        Assert.Contains("Select Distance: - ▾ ()", screen.Render());
        Assert.Contains("0 found", screen.Render());
        Assert.Equal(DistanceUnit.Turtle, SettingsService.DistanceUnit);
    }
}
