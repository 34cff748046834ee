/*
 * Shows the logged-in user's contacts and lets them open a chat, remove or block a contact, send
 * an invite, or go to the requests and search pages. Each time the page appears, LoadContacts
 * reads the stored user id, fetches that user through ApiUsersService, then fetches contacts
 * through ApiChatsService into ContactsList, which the XAML binds to because the page is its own
 * BindingContext. Successful remove and block actions reload the list. Each event handler catches
 * exceptions and shows an alert rather than letting them escape an async void method.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using LORNEZA.Services;

namespace LORNEZA;

public partial class Contacts : ContentPage
{
    private readonly ApiUsersService _apiUsers;
    private readonly ApiChatsService _apiChats;

    /// <summary>
    /// LoadContacts clears and refills this same instance, so the bound view updates without the
    /// property being replaced.
    /// </summary>
    public ObservableCollection<Users> ContactsList { get; set; } = new();

    public Contacts(ApiUsersService apiUsers, ApiChatsService apiChats)
    {
        InitializeComponent();
        BindingContext = this;
        _apiUsers = apiUsers;
        _apiChats = apiChats;

        // Tapping a contact passes that row's Users item to OpenChatPage.
        ContactTappedCommand = new Command<Users>(async (user) => await OpenChatPage(user));
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so the list refreshes after returning from a chat or from the
        // requests and search pages.
        await LoadContacts();
    }

    private async Task<int?> GetLoggedInUserIdAsync()
    {
        // A missing key yields 0, and any id of zero or below counts as no logged-in user; nothing
        // here awaits, so the method completes synchronously.
        var uid = Preferences.Get("LoggedInUsersId", 0);
        return uid <= 0 ? null : uid;
    }

    private async Task LoadContacts()
    {
        try
        {
            var loggedInUserId = await GetLoggedInUserIdAsync();
            if (loggedInUserId == null)
            {
                await DisplayAlert("Error", "No logged-in user found.", "OK");
                return;
            }

            var loggedInUser = await _apiUsers.GetUserByIdAsync(loggedInUserId.Value);
            if (loggedInUser == null)
            {
                await DisplayAlert("Error", "Could not load logged-in user data.", "OK");
                return;
            }

            var contacts = await _apiChats.GetContactsAsync(loggedInUser.Id);
            ContactsList.Clear();
            // Leaves the logged-in user out of the list if the server returns them among their own
            // contacts.
            foreach (var c in contacts.Where(c => c.Id != loggedInUser.Id))
            {
                // Trim drops the joining space when one part is empty, so Name "Ann" with Surname
                // "" gives "Ann".
                c.FullName = $"{c.Name} {c.Surname}".Trim();
                ContactsList.Add(c);
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", "Failed to load contacts: " + ex.Message, "OK");
        }
    }

    // Opens a chat with the selected contact
    private async Task OpenChatPage(Users? user)
    {
        if (user == null)
        {
            await DisplayAlert("Error", "Invalid contact selected.", "OK");
            return;
        }
        await Navigation.PushAsync(new ChatPage(user, null));
    }

    // Remove contact
    private async void OnRemoveInviteClicked(object sender, EventArgs e)
    {
        try
        {
            // The button's CommandParameter carries the row's Users item; any other sender or
            // parameter makes the handler do nothing.
            if (sender is Button btn && btn.CommandParameter is Users userToRemove)
            {
                bool confirm = await DisplayAlert("Confirm Remove", $"Remove {userToRemove.FullName} from your contacts?", "Yes", "No");
                if (!confirm) return;

                var loggedInUserId = await GetLoggedInUserIdAsync();
                if (loggedInUserId == null)
                {
                    await DisplayAlert("Error", "No logged-in user found.", "OK");
                    return;
                }

                bool removed = await _apiChats.RemoveAcceptedChatAsync(loggedInUserId.Value, userToRemove.Id);
                if (removed)
                {
                    await DisplayAlert("Removed", $"{userToRemove.FullName} has been removed.", "OK");
                    // The list is reloaded only after a successful removal, so a failure leaves it
                    // unchanged.
                    await LoadContacts();
                }
                else
                {
                    await DisplayAlert("Error", "Failed to remove contact.", "OK");
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", "Could not remove contact.", "OK");
        }
    }

    // Blocking from Contacts page
    private async void OnBlockClicked(object sender, EventArgs e)
    {
        try
        {
            if (sender is Button btn && btn.CommandParameter is Users userToBlock)
            {
                bool confirm = await DisplayAlert("Confirm Block", $"Block {userToBlock.FullName}?", "Yes", "No");
                if (!confirm) return;

                // Only the target's id is sent, unlike removal, which also passes the stored
                // logged-in id.
                bool result = await _apiUsers.BlockUserAsync(userToBlock.Id);
                if (result)
                {
                    await DisplayAlert("Blocked", $"{userToBlock.FullName} has been blocked.", "OK");
                    await LoadContacts();
                }
                else
                {
                    await DisplayAlert("Error", "Failed to block user.", "OK");
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", "Could not block the user.", "OK");
        }
    }

    // Options menu at top
    private async void OnOptionsClicked(object sender, EventArgs e)
    {
        try
        {
            // Dismissing the sheet gives "Cancel" or null, which match no branch below.
            var action = await DisplayActionSheet("Options", "Cancel", null, "Invite", "Requests", "Search Contact");

            // Load logged in user
            var loggedInUserId = await GetLoggedInUserIdAsync();
            // The user is looked up before the choice is checked, so a missing id or failed lookup
            // silently skips every option.
            if (loggedInUserId == null) return;

            var loggedInUser = await _apiUsers.GetUserByIdAsync(loggedInUserId.Value);
            if (loggedInUser == null) return;

            if (action == "Invite")
            {
                await ShowInviteDialog(loggedInUser);
            }
            else if (action == "Requests")
            {
                // Requests opens as a modal page, while search is pushed onto the navigation stack
                // with the loaded user.
                await Navigation.PushModalAsync(new ChatRequestsPage());
            }
            else if (action == "Search Contact")
            {
                await Navigation.PushAsync(new SearchContactsPage(loggedInUser));
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", "Could not open options.", "OK");
        }
    }

    // Invite dialog
    private async Task ShowInviteDialog(Users fromUser)
    {
        var input = await DisplayPromptAsync("Invite", "Enter email or phone number:", "Send", "Cancel", "e.g. user@example.com");
        // Cancel returns null, and null, empty or whitespace-only input all end the dialog without
        // any lookup.
        if (string.IsNullOrWhiteSpace(input)) return;

        var user = await _apiUsers.FindUserByEmailOrPhoneAsync(input.Trim());
        if (user == null)
        {
            await DisplayAlert("User Not Found", "No user found with the provided email or phone number.", "OK");
            return;
        }

        // Send invite
        bool sent = await _apiChats.SendChatInviteAsync(fromUser.Id, user.Id);
        // One alert picks both its title and its message from the invite result.
        await DisplayAlert(sent ? "Invite Sent" : "Failed", sent ? "Invitation sent successfully." : "Failed to send invite.", "OK");
    }

    /// <summary>
    /// Getter-only, set once in the constructor.
    /// </summary>
    public ICommand ContactTappedCommand { get; }
}
