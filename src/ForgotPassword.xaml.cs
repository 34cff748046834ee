/*
 * Runs the password-reset start page: the user enters an email or phone number, the page looks up
 * the matching account through the users service, then asks the server to send a code to that
 * address by email or SMS. Only after the send succeeds does it save the identifier and user id in
 * Preferences and open the verification page with the identifier. Every failure is reported in the
 * status label.
 */
using System.Text;
using LORNEZA.Services;

namespace LORNEZA;

public partial class ForgotPassword : ContentPage
{
    /// <summary>
    /// Built once in the constructor and reused by every button press.
    /// </summary>
    private readonly ApiUsersService _apiUsersService;

    public ForgotPassword()
    {
        InitializeComponent();
        var client = ApiUsersService.CreateDefaultClient();
        _apiUsersService = new ApiUsersService(client);
    }

    async void ForgotPasswordVerificationClicked(object sender, EventArgs e)
    {
        // When the text is null, the result is null, and the check below rejects it.
        string identifier = txtUsername.Text?.Trim();
        // Clears the previous attempt's message.
        statusLabel.Text = string.Empty;

        if (string.IsNullOrWhiteSpace(identifier))
        {
            statusLabel.Text = "Please enter your email or phone number.";
            return;
        }

        try
        {
            Users user;

            // Check if identifier is an email or phone number
            if (IsEmail(identifier))
            {
                user = await _apiUsersService.GetByEmailOrPhoneAsync(identifier, null);
            }
            else
            {
                user = await _apiUsersService.GetByEmailOrPhoneAsync(null, identifier);
            }

            if (user == null)
            {
                statusLabel.Text = "No account found with that email or phone number.";
                return;
            }

            // The server makes the 6-digit code and sends it by email or SMS
            bool sentSuccessfully = false;
            // Same test as the lookup, so the code goes through the channel matching the
            // identifier.
            if (IsEmail(identifier))
            {
                sentSuccessfully = await _apiUsersService.SendVerificationEmailAsync(identifier);
            }
            else
            {
                sentSuccessfully = await _apiUsersService.SendVerificationSmsAsync(identifier);
            }

            if (!sentSuccessfully)
            {
                statusLabel.Text = "Failed to send verification code. Please try again.";
                return;
            }

            // Store identifier and userId for persistence
            Preferences.Set("LastForgotIdentifier", identifier);
            Preferences.Set("LastForgotUserId", user.Id);

            statusLabel.Text = "Verification code sent!";
            await Navigation.PushAsync(new ForgotPasswordVerification(identifier));
        }
        catch (Exception ex)
        {
            // Lookup, send and navigation errors all show the same message as a failed send.
            statusLabel.Text = "Failed to send verification code. Please try again.";
            Console.WriteLine($"ForgotPassword error: {ex.Message}");
        }
    }

    bool IsEmail(string input)
    {
        // Any "@" counts, so "a@b" is an email; everything else is treated as a phone number.
        return !string.IsNullOrWhiteSpace(input) && input.Contains("@");
    }
}
