/*
 * Runs a three-step account deletion flow on one page: an intro, a password step that asks the
 * service to email a deletion code, and a code step that confirms deletion. ShowState switches
 * between the three layouts. The password is cached once a code request succeeds, so resending can
 * reuse it. The user id comes from preferences when the page is constructed. After a confirmed
 * deletion the page logs out, clears that preference and replaces the app's main page.
 */
using LORNEZA.Helpers;
using LORNEZA.Services;
using Microsoft.Maui.Controls;

namespace LORNEZA;

public partial class DeleteAccountPage : ContentPage
{
    private readonly ApiUsersService _apiUsers;
    private readonly int _userId;

    // Cached after the first step so we don't make the user retype the password if
    // they hit "Resend".
    private string _cachedPassword;


    public DeleteAccountPage()
    {
        InitializeComponent();
        _apiUsers = ServiceHelper.GetService<ApiUsersService>();
        // Defaults to 0 when no id is stored, and every handler that needs the id treats a value
        // of zero or less as a missing session.
        _userId = Preferences.Get("LoggedInUsersId", 0);
    }


    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Each time the page appears it returns to the intro, while the cached password and field
        // contents are kept.
        ShowState(IntroState);
    }


    // ---------- UI state helpers ----------

    private void ShowState(VerticalStackLayout state)
    {
        // Each comparison is done separately, so at most one layout is visible; passing any other
        // layout would hide all three.
        IntroState.IsVisible    = state == IntroState;
        PasswordState.IsVisible = state == PasswordState;
        CodeState.IsVisible     = state == CodeState;
    }


    private void SetLoading(bool busy)
    {
        LoadingOverlay.IsVisible = busy;
    }


    private void ShowError(Label label, string message)
    {
        label.Text = message;
        // A null or blank message hides the label, which is how ShowError(label, null) clears an
        // error.
        label.IsVisible = !string.IsNullOrWhiteSpace(message);
    }


    // ---------- Navigation back ----------

    private async void OnBackTapped(object sender, System.EventArgs e)
    {
        await Navigation.PopAsync();
    }


    // ---------- Step 1: Confirm it's them -> password state ----------

    private void OnContinueToPasswordClicked(object sender, System.EventArgs e)
    {
        // Clears the previous error and any old password text so that a repeated visit starts
        // empty.
        ShowError(PasswordErrorLabel, null);
        PasswordEntry.Text = string.Empty;
        ShowState(PasswordState);
        PasswordEntry.Focus();
    }


    // ---------- Step 2: Request deletion code ----------

    private async void OnSendCodeClicked(object sender, System.EventArgs e)
    {
        if (_userId <= 0)
        {
            ShowError(PasswordErrorLabel, "Session error. Please log in again.");
            return;
        }

        string password = PasswordEntry.Text;
        if (string.IsNullOrWhiteSpace(password))
        {
            ShowError(PasswordErrorLabel, "Please enter your password.");
            return;
        }

        ShowError(PasswordErrorLabel, null);
        SetLoading(true);
        // Keeps the user from sending duplicate requests while one is in progress; the finally
        // block turns it back on even after an early return.
        SendCodeButton.IsEnabled = false;

        try
        {
            var result = await _apiUsers.RequestDeletionCodeAsync(_userId, password);
            // A null result and a failed result are handled the same way, and the service's reason
            // is shown when it gives one.
            if (result == null || !result.Success)
            {
                ShowError(PasswordErrorLabel, result?.Reason ?? "Could not send code. Try again.");
                return;
            }

            // The password is cached only after the service accepts it.
            _cachedPassword = password;
            // Mask the email a little for privacy
            CodeSentLabel.Text = $"We sent a code to {MaskEmail(result.Email)}.";
            CodeEntry.Text = string.Empty;
            ShowError(CodeErrorLabel, null);
            ShowState(CodeState);
            CodeEntry.Focus();
        }
        finally
        {
            SetLoading(false);
            SendCodeButton.IsEnabled = true;
        }
    }


    private async void OnResendCodeClicked(object sender, System.EventArgs e)
    {
        // If there is no cached password yet, the user is sent back to the password step instead
        // of getting an error.
        if (_userId <= 0 || string.IsNullOrWhiteSpace(_cachedPassword))
        {
            ShowState(PasswordState);
            return;
        }

        SetLoading(true);
        try
        {
            var result = await _apiUsers.RequestDeletionCodeAsync(_userId, _cachedPassword);
            if (result == null || !result.Success)
            {
                ShowError(CodeErrorLabel, result?.Reason ?? "Could not resend code.");
                return;
            }
            CodeSentLabel.Text = $"New code sent to {MaskEmail(result.Email)}.";
            ShowError(CodeErrorLabel, null);
        }
        finally
        {
            SetLoading(false);
        }
    }


    // ---------- Step 3: Confirm with code (final) ----------

    private async void OnConfirmDeleteClicked(object sender, System.EventArgs e)
    {
        string code = CodeEntry.Text?.Trim();
        // Only the length is checked, so a value such as "12a456" still goes to the service.
        if (string.IsNullOrWhiteSpace(code) || code.Length != 6)
        {
            ShowError(CodeErrorLabel, "Enter the 6-digit code from your email.");
            return;
        }

        bool confirmed = await DisplayAlert(
            "Delete account?",
            "Your account will be deactivated immediately and permanently deleted in 90 days. Log back in within that time to cancel.",
            "Delete",
            "Cancel");

        // Cancelling leaves the code and the page state as they were.
        if (!confirmed) return;

        ShowError(CodeErrorLabel, null);
        SetLoading(true);
        ConfirmDeleteButton.IsEnabled = false;

        try
        {
            var result = await _apiUsers.ConfirmDeletionAsync(_userId, code);
            if (result == null || !result.Success)
            {
                ShowError(CodeErrorLabel, result?.Reason ?? "Could not confirm. Check the code and try again.");
                return;
            }

            // Log out locally so the app returns to the login screen
            _apiUsers.Logout();
            // Removing the key means a later page reads 0 and treats the session as gone.
            Preferences.Remove("LoggedInUsersId");

            // Uses day, full month name and year; if the service sends no date, the sentence reads
            // "deleted on in 90 days".
            string scheduledDate = result.ScheduledFor?.ToString("d MMMM yyyy") ?? "in 90 days";
            await DisplayAlert(
                "Account scheduled for deletion",
                $"Your account will be permanently deleted on {scheduledDate}. Log back in any time before then to cancel and restore your account.",
                "OK");

            // Drop the user back at the entry page
            Application.Current.MainPage = new NavigationPage(new MainPage());
        }
        catch (System.Exception ex)
        {
            // Service exceptions are caught only in this handler and shown in the code error
            // label.
            ShowError(CodeErrorLabel, $"Unexpected error: {ex.Message}");
        }
        finally
        {
            SetLoading(false);
            ConfirmDeleteButton.IsEnabled = true;
        }
    }


    // "someone@example.com" -> "s*****e@example.com"
    private static string MaskEmail(string email)
    {
        // Null or blank input gets a generic phrase instead of an address.
        if (string.IsNullOrWhiteSpace(email)) return "your email";
        int at = email.IndexOf('@');
        // Returns the address unmasked when there is no '@' (-1), when it comes first (0), or when
        // the local part is one character (1).
        if (at <= 1) return email;
        string local = email.Substring(0, at);
        string domain = email.Substring(at);
        if (local.Length <= 2)
        {
            return $"{local[0]}*{domain}";
        }
        return $"{local[0]}{new string('*', System.Math.Max(1, local.Length - 2))}{local[^1]}{domain}";
    }
}
