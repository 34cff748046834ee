/*
 * Runs the password-recovery code check for an identifier given to the constructor. A non-blank
 * code is verified with the server, then the matching user is fetched. On success, the identifier
 * and user id go to Preferences, and Create_New_Password opens with the identifier and code.
 */
using System;
using System.Net.Http;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using LORNEZA.Services;

namespace LORNEZA
{
    public partial class ForgotPasswordVerification : ContentPage
    {
        /// <summary>
        /// The email or phone number from the previous step, used for verification, lookup and the
        /// stored preference.
        /// </summary>
        private readonly string _emailOrPhone;
        private readonly ApiUsersService _apiUsersService;

        public ForgotPasswordVerification(string emailOrPhoneNumber)
        {
            InitializeComponent();
            _emailOrPhone = emailOrPhoneNumber;
            var client = ApiUsersService.CreateDefaultClient();
            _apiUsersService = new ApiUsersService(client);
        }

        private async void VerifyButton(object sender, EventArgs e)
        {
            string enteredCode = verificationCodeEntry.Text?.Trim();
            // Cleared first so a message from an earlier attempt does not linger.
            statusLabel.Text = string.Empty;

            if (string.IsNullOrWhiteSpace(enteredCode))
            {
                statusLabel.Text = "Please enter the verification code.";
                return;
            }

            // A rejected code only updates statusLabel; the user can retry on this page.
            if (!await _apiUsersService.VerifyCodeAsync(_emailOrPhone, enteredCode))
            {
                statusLabel.Text = "Verification code is incorrect.";
                return;
            }

            try
            {
                // The one identifier is passed for both arguments, whether it is an email or a
                // phone number.
                var user = await _apiUsersService.GetByEmailOrPhoneAsync(_emailOrPhone, _emailOrPhone);
                if (user == null)
                {
                    await DisplayAlert("Error", "User not found on the server.", "OK");
                    return;
                }

                Preferences.Set("LastForgotIdentifier", _emailOrPhone);
                Preferences.Set("LastForgotUserId", user.Id);

                await DisplayAlert("Success", "Verification successful!", "OK");
                await Navigation.PushAsync(new Create_New_Password(_emailOrPhone, enteredCode));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Server error during verification: " + ex.Message, "OK");
            }
        }
    }
}
