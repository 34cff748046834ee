namespace LORNEZA;

/// <summary>
/// A user's public profile: name and picture.
/// </summary>
public partial class ProfilePage : ContentPage
{
    private readonly Users _user;

    public ProfilePage(Users user)
    {
        InitializeComponent();
        _user = user;
        Title = user.DisplayName;
        NameLabel.Text = user.DisplayName;
        ProfileImage.Source = user.ProfileImagePath;
    }
}
