/*
 * Lets a user whose account is pending deletion cancel it and then return to the previous page to
 * log in again. The scheduled deletion date is shown in the label, and the restore button posts
 * through ApiUsersService.RestoreAccountAsync.
 */
using LORNEZA.Helpers;
using LORNEZA.Services;

namespace LORNEZA;

/// <summary>
/// Shown when an account pending deletion logs in: restoring cancels the deletion.
/// </summary>
public partial class RestoreAccountPage : ContentPage
{
    private readonly ApiUsersService _apiUsers;
    private readonly int _userId;

    public RestoreAccountPage(int userId, DateTime? scheduledFor)
    {
        InitializeComponent();
        _apiUsers = ServiceHelper.GetService<ApiUsersService>();
        _userId = userId;
        // A null date shows "a date soon". Otherwise the format gives the day, the full month name
        // and the year in the current culture.
        ScheduleLabel.Text = $"Your account will be permanently deleted on {scheduledFor?.ToString("d MMMM yyyy") ?? "a date soon"}. Restore it to keep everything.";
    }

    private async void OnRestoreClicked(object sender, EventArgs e)
    {
        // RestoreAccountAsync returns false for a refusal and for an unreachable server alike, so
        // one message covers both.
        if (!await _apiUsers.RestoreAccountAsync(_userId))
        {
            await DisplayAlert("Error", "Could not restore the account. Please try again.", "OK");
            return;
        }

        await DisplayAlert("Account restored", "Welcome back! Log in to continue.", "OK");
        await Navigation.PopAsync();
    }

    private async void OnBackClicked(object sender, EventArgs e) => await Navigation.PopAsync();
}
