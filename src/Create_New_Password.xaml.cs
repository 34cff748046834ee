using LORNEZA.Services;

namespace LORNEZA;

/// <summary>
/// The last step of a password reset: the new password, typed twice, for the account with this
/// email or phone number and the code sent to it.
/// </summary>
public partial class Create_New_Password : ContentPage
{
    private readonly ApiUsersService _apiUsers = new(ApiUsersService.CreateDefaultClient());
    private readonly string _identifier;
    private readonly string _code;

    public Create_New_Password(string identifier, string code)
    {
        InitializeComponent();
        _identifier = identifier;
        _code = code;
    }

    private async void OnSaveClicked(object sender, EventArgs e)
    {
        var password = PasswordEntry.Text;
        if (string.IsNullOrWhiteSpace(password))
        {
            statusLabel.Text = "Please enter a new password.";
            return;
        }

        if (password != ConfirmEntry.Text)
        {
            statusLabel.Text = "The passwords do not match.";
            return;
        }

        if (!await _apiUsers.ResetPasswordAsync(_identifier, _code, password))
        {
            statusLabel.Text = "Could not change the password. Please try again.";
            return;
        }

        await DisplayAlert("Password changed", "You can now log in with your new password.", "OK");
        await Navigation.PopToRootAsync();
    }
}
