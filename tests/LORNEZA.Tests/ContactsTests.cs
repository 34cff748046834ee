/*
 * Drives the contacts screen end to end against the stub device and server. Each test creates
 * users, links them through ApiChatsService calls, logs in with TestHost and then taps, types and
 * answers dialogs on the returned Screen. It checks both what the screen renders and what the
 * service reports afterwards. ContactOf must run before OpenContacts so the contacts already exist
 * when the page first loads.
 */
using LORNEZA.Services;
using Stubs.Device;
using Stubs.Server;
using Xunit;

namespace LORNEZA.Tests;

public class ContactsTests
{
    /// <summary>
    /// Changes made by taps in the app are read back through this service, and the setup it
    /// performs appears on the app's screens. xUnit builds a new test class instance, and so a new
    /// service, for each fact.
    /// </summary>
    private readonly ApiChatsService _chats = new();


    /// <summary>
    /// Returns only once the Contacts page is current, so callers can tap and read the list without
    /// racing the navigation.
    /// </summary>
    private static async Task<Screen> OpenContacts(User me)
    {
        var screen = await TestHost.LogIn(me);
        screen.Tap("Contacts");
        await screen.WaitForPage<Contacts>();
        return screen;
    }

    /// <summary>
    /// Builds a mutual contact the way two people would: the new user invites me, then me accepts
    /// it. Single throws if that invite is missing or duplicated, so broken setup fails here and
    /// not in a later assertion.
    /// </summary>
    private async Task<User> ContactOf(User me, string name)
    {
        var friend = TestHost.NewUser(name);
        await _chats.SendInviteAsync(friend.Id, me.Id);
        await _chats.AcceptInviteAsync((await _chats.GetPendingInvitesAsync(me.Id)).Single(i => i.FromUserId == friend.Id).Id, me.Id);
        return friend;
    }

    [Fact]
    public async Task Contacts_lists_the_signed_in_users_contacts_or_says_no_one_is_signed_in()
    {
        var me = TestHost.NewUser();
        await ContactOf(me, "Sipho");
        await ContactOf(me, "Zanele");

        var screen = await OpenContacts(me);
        // Waiting for the contact added last means the list has loaded, so one render can be
        // checked for the other contact as well.
        await screen.WaitForText("Zanele");
        Assert.Contains("Sipho", screen.Render());
        // The signed-in user must never appear as their own contact.
        Assert.DoesNotContain(me.Name, screen.Render());

        // Storing 0 as the logged-in id makes reopening the page show this dialog instead of a
        // list.
        Preferences.Set("LoggedInUsersId", 0);
        await screen.Back();
        screen.Tap("Contacts");
        Assert.Equal("No logged-in user found.", (await screen.WaitForDialog()).Message);
    }

    [Fact]
    public async Task Tapping_a_contact_opens_the_chat_where_sent_messages_reach_the_other_user()
    {
        var me = TestHost.NewUser();
        var friend = await ContactOf(me, "Sipho");
        var chat = await _chats.GetOrCreateChatBetweenUsersAsync(friend.Id, me.Id);
        // Seeds one message from the friend so the chat page has history to show when opened.
        await _chats.SaveChatMessageAsync(new() { ChatId = chat.ChatId, FromUserId = friend.Id, ToUserId = me.Id, Content = "howzit" });

        var screen = await OpenContacts(me);
        await screen.WaitForText("Sipho");
        screen.Tap("Sipho");
        await screen.WaitForPage<ChatPage>();
        await screen.WaitForText("howzit");

        screen.Type("Type a message", "see you at nine");
        // Your own message renders under "You"; the tick is awaited before reading the server, so
        // the send has landed.
        await screen.WaitForText("You\nsee you at nine");
        await screen.WaitForText("✓");
        var seen = await _chats.GetMessagesAsync(chat.ChatId, friend.Id, me.Id);
        // The server returns the chat oldest first: the seeded message, then the typed one.
        Assert.Equal(["howzit", "see you at nine"], seen.Select(m => m.Content));
    }

    [Fact]
    public async Task Contacts_can_be_removed_and_blocked_after_confirming()
    {
        var me = TestHost.NewUser();
        var first = await ContactOf(me, "Anele");
        var second = await ContactOf(me, "Bongani");
        var screen = await OpenContacts(me);
        await screen.WaitForText("Bongani");

        // The first Remove button belongs to the contact added first, which the confirmation text
        // checks.
        screen.Tap("Remove");
        var confirm = await screen.WaitForDialog();
        Assert.Equal("Remove Anele Nkosi from your contacts?", confirm.Message);
        confirm.Answer("Yes");
        (await screen.WaitForDialog()).Answer("OK");
        await screen.Until(() => !screen.Render().Contains("Anele"));
        Assert.DoesNotContain(await _chats.GetContactsAsync(me.Id), u => u.Id == first.Id);

        screen.Tap("Block");
        (await screen.WaitForDialog()).Answer("No");
        Assert.Empty(await _chats.GetBlockedContactsAsync(me.Id));
        screen.Tap("Block");
        (await screen.WaitForDialog()).Answer("Yes");
        Assert.Equal("Bongani Nkosi has been blocked.", (await screen.WaitForDialog()).Message);
        Assert.Equal(second.Id, Assert.Single(await _chats.GetBlockedContactsAsync(me.Id)).Id);
    }

    [Fact]
    public async Task Options_invite_requests_and_search()
    {
        var me = TestHost.NewUser();
        var known = TestHost.NewUser("Lerato");
        var asker = TestHost.NewUser("Musa");
        var pest = TestHost.NewUser("Pieter");
        // Two waiting invites give the Requests page one to accept and one to decline. The third
        // user has no link to me, so it can be invited.
        await _chats.SendInviteAsync(asker.Id, me.Id);
        await _chats.SendInviteAsync(pest.Id, me.Id);
        var screen = await OpenContacts(me);
        await screen.WaitForText("No contacts yet.");

        // Each menu choice opens the Options sheet and picks one entry from it.
        async Task Option(string choice)
        {
            screen.Tap("Options");
            (await screen.WaitForDialog()).Answer(choice);
        }

        await Option("Invite");
        (await screen.WaitForDialog()).Answer("0" + known.PhoneNumber[3..]);
        Assert.Equal("Invite Sent", (await screen.WaitForDialog()).Title);
        screen.Dialog.Answer("OK");
        Assert.Contains(await _chats.GetPendingInvitesAsync(known.Id), i => i.FromUserId == me.Id);

        await Option("Invite");
        (await screen.WaitForDialog()).Answer("nobody@mail.example");
        Assert.Equal("User Not Found", (await screen.WaitForDialog()).Title);
        screen.Dialog.Answer("OK");

        await Option("Requests");
        await screen.WaitForPage<ChatRequestsPage>();
        await screen.WaitForText("Pieter");
        // Find narrows the tap to the Accept button in the accepted asker's row.
        screen.Tap(screen.Find("Accept", "Musa"));
        await screen.Until(() => !screen.Render().Contains("Musa"));
        // Only the other request is left, so the single Decline button refers to it.
        screen.Tap("Decline");
        await screen.WaitForText("No pending requests.");
        screen.Tap("Close");
        // After closing, the accepted asker appears in the contacts list and no invites remain
        // pending.
        await screen.WaitForText("Musa");
        Assert.Empty(await _chats.GetPendingInvitesAsync(me.Id));

        await Option("Search Contact");
        await screen.WaitForPage<SearchContactsPage>();
        screen.Render();
        // The element at index 1 of the rendered page is tapped; the test only checks that this
        // leads back to Contacts.
        screen.Tap(1);
        await screen.WaitForPage<Contacts>();
    }
}
