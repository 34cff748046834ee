/*
 * Hub that sends the signed-in user on to the other screens. The Users object from login feeds the
 * greeting and the profile page. Contacts is resolved from the service container, and Options
 * shows a popup whose commands close it before pushing the chosen page.
 */
using CommunityToolkit.Maui.Views;
using LORNEZA.Helpers;
using LORNEZA.Popups;

namespace LORNEZA;

/// <summary>
/// The signed-in user's hub, opened after login.
/// </summary>
public partial class Home : ContentPage
{
    private readonly Users _user;

    public Home(Users user)
    {
        InitializeComponent();
        _user = user;
        WelcomeLabel.Text = $"Hey, {user.Name}";
    }

    /// <summary>Search opens the video feed, My Uploads the user's own videos.</summary>
    private void OnOptionsClicked(object sender, EventArgs e)
    {
        var options = new OptionsPopup();
        // Open takes a page factory, so a page is only created when its option is chosen, and the
        // popup is closed before the push.
        Command Open(Func<Page> page) => new(async () =>
        {
            options.Close();
            await Navigation.PushAsync(page());
        });
        options.SearchCommand = Open(() => new VideoFilterPage());
        options.MyUploadsCommand = Open(() => new MyVideosPage());
        this.ShowPopup(options);
    }

    private async void OnContactsClicked(object sender, EventArgs e)
        => await Navigation.PushAsync(ServiceHelper.GetService<Contacts>());

    private async void OnWalletClicked(object sender, EventArgs e)
        => await Navigation.PushAsync(new Wallet());

    private async void OnProfileClicked(object sender, EventArgs e)
        => await Navigation.PushAsync(new ProfilePage(_user));

    private async void OnDeleteAccountClicked(object sender, EventArgs e)
        => await Navigation.PushAsync(new DeleteAccountPage());
}
