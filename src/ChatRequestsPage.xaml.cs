/*
 * Lists and answers the signed-in user's pending chat invites. Each appearance reloads the list
 * from the server. Accept and Decline both go through Answer, which removes the invite only when
 * the server call returns true. Otherwise it shows one error alert, whether the call returned
 * false or threw.
 */
using System.Collections.ObjectModel;
using LORNEZA.Data;
using LORNEZA.Services;

namespace LORNEZA;

/// <summary>
/// The signed-in user's pending chat invites, shown modally; accepting one makes the sender a
/// contact.
/// </summary>
public partial class ChatRequestsPage : ContentPage
{
    private readonly ApiChatsService _apiChats = new();

    public ObservableCollection<ChatInviteModel> Invites { get; } = new();

    public ChatRequestsPage()
    {
        InitializeComponent();
        BindingContext = this;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        var invites = await _apiChats.GetPendingInvitesAsync(Preferences.Get("LoggedInUsersId", 0));
        // Each appearance asks anew, and clearing drops the results of the previous one.
        Invites.Clear();
        foreach (var invite in invites)
            Invites.Add(invite);
    }

    private async void OnAcceptClicked(object sender, EventArgs e)
    {
        // The button's CommandParameter carries its row's invite; a click from any other sender
        // does nothing.
        if (sender is Button { CommandParameter: ChatInviteModel invite })
            await Answer(invite, () => _apiChats.AcceptInviteAsync(invite.Id, Preferences.Get("LoggedInUsersId", 0)));
    }

    private async void OnDeclineClicked(object sender, EventArgs e)
    {
        if (sender is Button { CommandParameter: ChatInviteModel invite })
            await Answer(invite, () => _apiChats.DeclineInviteAsync(invite.Id));
    }

    /// <summary>
    /// Taking the call as a delegate lets accept and decline share this success and error path; the
    /// list changes only on a true result.
    /// </summary>
    private async Task Answer(ChatInviteModel invite, Func<Task<bool>> send)
    {
        try
        {
            if (await send())
            {
                Invites.Remove(invite);
                return;
            }
        }
        catch (Exception)
        {
        }
        await DisplayAlert("Error", "Could not answer the request.", "OK");
    }

    private async void OnCloseClicked(object sender, EventArgs e)
    {
        await Navigation.PopModalAsync();
    }
}
