/*
 * Checks a new account's form, builds the Users object and sends a verification email before going
 * on to VerificationPage with that object. Each check stops at the first failure and shows a
 * message in statusLabel. Nothing is sent to the server until every field is filled, the email
 * contains an '@' and the phone number passes the South African check.
 */
using LORNEZA.Helpers;
using LORNEZA.Services;

namespace LORNEZA;

/// <summary>
/// Collects a new account's details and emails a code; the account is made once VerificationPage
/// accepts the code.
/// </summary>
public partial class Registration : ContentPage
{
    private readonly ApiUsersService _apiUsers = new(ApiUsersService.CreateDefaultClient());

    public Registration()
    {
        InitializeComponent();
    }

    private async void OnRegisterClicked(object sender, EventArgs e)
    {
        statusLabel.Text = string.Empty;
        var name = NameEntry.Text?.Trim();
        var surname = SurnameEntry.Text?.Trim();
        var email = EmailEntry.Text?.Trim();
        var phone = PhoneEntry.Text?.Trim();
        var password = PasswordEntry.Text;

        if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(surname) || string.IsNullOrWhiteSpace(email)
            || string.IsNullOrWhiteSpace(phone) || string.IsNullOrWhiteSpace(password))
        {
            statusLabel.Text = "Please fill in every field.";
            return;
        }

        if (!email.Contains('@'))
        {
            statusLabel.Text = "Please enter a valid email address.";
            return;
        }

        if (!SouthAfricanPhoneHelper.IsValidSouthAfricanNumber(phone))
        {
            statusLabel.Text = "Please enter a valid South African mobile number.";
            return;
        }

        // A device with no last known position gives null, which is stored as 0,0.
        var here = await Geolocation.Default.GetLastKnownLocationAsync();
        // The phone number is stored in the helper's international form, not as typed.
        var user = new Users
        {
            Name = name,
            Surname = surname,
            Email = email,
            PhoneNumber = SouthAfricanPhoneHelper.FormatToInternational(phone),
            Password = password,
            Latitude = here?.Latitude ?? 0,
            Longitude = here?.Longitude ?? 0
        };

        // The account is not created here; the built user goes to VerificationPage only after the
        // email has been sent.
        if (!await _apiUsers.SendVerificationEmailAsync(email))
        {
            statusLabel.Text = "Failed to send verification code. Please try again.";
            return;
        }

        await Navigation.PushAsync(new VerificationPage(user));
    }
}
