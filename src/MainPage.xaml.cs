/*
 * Runs the sign-in page, trying a silent login from stored credentials when the page is built and
 * handling manual login from the form. Both paths call LoginWithStatusAsync and check the result
 * in the same order: null, suspended, pending deletion, then success with a user. On success the
 * user id goes into Preferences, the heartbeat service is started if it resolves, and Home is
 * pushed. A manual login saves the email in Preferences and the password in SecureStorage, which
 * is where the silent login reads them from on a later launch.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using LORNEZA.Services;
using System.Threading.Tasks;

namespace LORNEZA;

public partial class MainPage : ContentPage
{
    private readonly ApiUsersService _apiUsers;
    private const string LegalUrl = "https://app.example/#legal";

    public MainPage()
    {
        InitializeComponent();
        // The service must be resolved before CheckAutoLogin runs, because auto-login uses it
        // straight away.
        _apiUsers = LORNEZA.Helpers.ServiceHelper.GetService<ApiUsersService>();
        // CheckAutoLogin is async void, so the constructor returns without waiting for it, and its
        // exceptions are caught inside it.
        CheckAutoLogin();
    }

    private async void CheckAutoLogin()
    {
        try
        {
            var email = Preferences.Get("SavedEmail", string.Empty);
            // A null from SecureStorage becomes empty, so the check below skips the login.
            var password = await SecureStorage.GetAsync("SavedPassword") ?? string.Empty;
            if (!string.IsNullOrWhiteSpace(email) && !string.IsNullOrWhiteSpace(password))
            {
                var result = await _apiUsers.LoginWithStatusAsync(email, password);
                // A null result leaves the user on this page with the saved credentials kept.
                if (result == null) return;
                if (result.Suspended)
                {
                    // Erasing both saved values stops later launches from retrying a suspended
                    // account.
                    Preferences.Remove("SavedEmail");
                    SecureStorage.Remove("SavedPassword");
                    return;
                }
                // A pending deletion with a UserId of zero or less falls through to the success
                // check.
                if (result.PendingDeletion && result.UserId > 0)
                {
                    await Navigation.PushAsync(new RestoreAccountPage(result.UserId, result.ScheduledFor));
                    return;
                }
                if (result.Success && result.User != null)
                {
                    Preferences.Set("LoggedInUsersId", result.User.Id);
                    // The null-conditional call skips the heartbeat when the service cannot be
                    // resolved.
                    LORNEZA.Helpers.ServiceHelper.GetService<LORNEZA.Services.HeartbeatService>()?.Start(result.User.Id);
                    await Navigation.PushAsync(new Home(result.User));
                    return;
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Auto-login failed: {ex.Message}");
        }
    }

    private async void LoginButton(object sender, EventArgs e)
    {
        statusLabel.Text = string.Empty;
        // Only the email is trimmed, so spaces in the password are kept.
        var email = txtUsername.Text?.Trim();
        var password = txtPassword.Text;

        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
        {
            statusLabel.Text = "Please enter both email and password.";
            return;
        }

        try
        {
            var result = await _apiUsers.LoginWithStatusAsync(email, password);
            if (result == null)
            {
                statusLabel.Text = "Login failed. Please try again.";
                return;
            }

            if (result.Suspended)
            {
                statusLabel.Text = result.Reason ?? "Your account has been suspended. Please contact support@app.example.";
                return;
            }

            if (result.PendingDeletion && result.UserId > 0)
            {
                await Navigation.PushAsync(new RestoreAccountPage(result.UserId, result.ScheduledFor));
                return;
            }

            if (!result.Success || result.User == null)
            {
                statusLabel.Text = result.Reason ?? "Invalid username or password.";
                return;
            }

            // Credentials are stored only after a successful login, before navigation, so the next
            // silent login finds them.
            Preferences.Set("SavedEmail", email);
            await SecureStorage.SetAsync("SavedPassword", password);
            Preferences.Set("LoggedInUsersId", result.User.Id);
            LORNEZA.Helpers.ServiceHelper.GetService<LORNEZA.Services.HeartbeatService>()?.Start(result.User.Id);
            await Navigation.PushAsync(new Home(result.User));
        }
        catch (Exception ex)
        {
            // Any exception, including one from the SecureStorage write or from navigation, shows
            // this same generic message.
            statusLabel.Text = "Login failed. Please try again.";
            Console.WriteLine($"Login error: {ex.Message}");
        }
    }

    private async void SignUpButton(object sender, EventArgs e) => await Navigation.PushAsync(new Registration());
    private async void ForgotPasswordButton(object sender, TappedEventArgs e) => await Navigation.PushAsync(new ForgotPassword());

    /// <summary>
    /// All three links open the same LegalUrl.
    /// </summary>
    private async void OnTermsTapped(object sender, TappedEventArgs e)      => await OpenLegalUrl(LegalUrl);
    private async void OnPrivacyTapped(object sender, TappedEventArgs e)    => await OpenLegalUrl(LegalUrl);
    private async void OnCommunityTapped(object sender, TappedEventArgs e)  => await OpenLegalUrl(LegalUrl);

    private async Task OpenLegalUrl(string url)
    {
        try   { await Microsoft.Maui.ApplicationModel.Browser.Default.OpenAsync(url, Microsoft.Maui.ApplicationModel.BrowserLaunchMode.External); }
        catch { await DisplayAlert("Could not open page", $"Please visit {url} in your browser.", "OK"); }
    }
}
