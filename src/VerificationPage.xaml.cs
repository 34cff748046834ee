/*
 * Checks a user's verification code with the API, then registers that user and saves the created
 * account's id, email and display name in preferences before opening the main page. The
 * constructor keeps the Users object passed in and builds its own API service on a default client.
 * Registration runs only after the code check succeeds. A separate handler asks for a new code by
 * email.
 */
using System;
using System.Net.Http;
using LORNEZA.Services;
using Microsoft.Maui.Storage;

namespace LORNEZA;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class VerificationPage : ContentPage
{
    private readonly ApiUsersService _apiUsers;
    /// <summary>
    /// Filled in after a successful check and sent as the registration payload.
    /// </summary>
    private Users _user;

    public VerificationPage(Users user)
    {
        InitializeComponent();
        _user = user;
        var client = ApiUsersService.CreateDefaultClient();
        _apiUsers = new ApiUsersService(client);
    }

    // VerifyButton
    private async void VerifyButton(object sender, EventArgs e)
    {
        var enteredCode = verificationCodeEntry.Text?.Trim();
        if (string.IsNullOrWhiteSpace(enteredCode))
        {
            statusLabel.Text = "Please enter the verification code.";
            return;
        }

        try
        {
            var ok = await _apiUsers.VerifyCodeAsync(_user.Email, enteredCode);
            if (!ok)
            {
                statusLabel.Text = "Verification failed.";
                return;
            }

            _user.IsVerified = true;
            _user.IsLoggedIn = true;
            // Trim drops the stray space when a part is empty: Name "Ann" with Surname "" gives
            // "Ann".
            _user.FullName = (_user.Name + " " + _user.Surname).Trim();
            // Falls back to the phone number when the email is blank.
            _user.UserName = !string.IsNullOrWhiteSpace(_user.Email) ? _user.Email : _user.PhoneNumber;

            // Null fields get defaults before registration; existing values are kept.
            _user.Location = _user.Location ?? "Unknown";
            _user.ProfilePicture = _user.ProfilePicture ?? "";
            _user.FilePath = _user.FilePath ?? "";
            _user.Videos = _user.Videos ?? "";
            _user.LinkedAccountEmail = _user.Email ?? "";

            // A null result means registration failed, and error holds the text shown to the user.
            var (created, error) = await _apiUsers.RegisterUserWithErrorAsync(_user);

            if (created == null)
            {
                statusLabel.Text = error;
                await DisplayAlert("Registration Failed", error, "OK");
                return;
            }

            Microsoft.Maui.Storage.Preferences.Set("LoggedInUsersId", created.Id);
            Microsoft.Maui.Storage.Preferences.Set("LoggedInUserEmail", created.Email ?? "");
            // When the returned FullName is null, the name is rebuilt from its parts.
            Microsoft.Maui.Storage.Preferences.Set("LoggedInUserName", created.FullName ?? (created.Name + " " + created.Surname).Trim());

            await DisplayAlert("Success", "Verification successful!", "OK");
            await Navigation.PushAsync(new MainPage());
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", ex.Message, "OK");
        }
    }

    // Resend Code
    private async void ResendCodeButton_Clicked(object sender, EventArgs e)
    {
        // Stays false when there is no email, so the status reports a failed resend without
        // calling the API.
        bool sent = false;

        try
        {
            if (!string.IsNullOrWhiteSpace(_user.Email))
            {
                sent = await _apiUsers.SendVerificationEmailAsync(_user.Email);
            }
        }
        catch (Exception ex)
        {
            statusLabel.Text = "Error: " + ex.Message;
            return;
        }

        statusLabel.Text = sent ? "New verification code sent." : "Failed to resend code.";
    }
}
