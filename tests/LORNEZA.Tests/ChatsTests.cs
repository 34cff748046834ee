/*
 * Checks ApiChatsService against the server for invites and contacts, blocks and reports, and chat
 * messages. Every call goes over HTTP, and the results are checked with further service calls or
 * against TestHost.Store. Each test makes its own users, so what one test creates does not show up
 * in another's lists.
 */
using LORNEZA.Models;
using LORNEZA.Services;
using Xunit;

namespace LORNEZA.Tests;

public class ChatsTests
{
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so every test gets its own service.
    /// </summary>
    private readonly ApiChatsService _chats = new();

    [Fact]
    public async Task Invites_make_contacts_and_can_be_declined_or_removed()
    {
        var me = TestHost.NewUser();
        var friend = TestHost.NewUser("Sipho");
        var stranger = TestHost.NewUser("Zanele");

        // The first argument is the sender and the second the recipient: both invites show up as
        // pending for me, from friend and stranger.
        Assert.True(await _chats.SendInviteAsync(friend.Id, me.Id));
        Assert.True(await _chats.SendInviteAsync(stranger.Id, me.Id));
        var pending = await _chats.GetPendingInvitesAsync(me.Id);
        // Pending invites come back in the order they were sent.
        Assert.Equal([friend.Id, stranger.Id], pending.Select(i => i.FromUserId));
        Assert.Equal(friend.FullName, pending[0].FromUserName);

        // Accepting makes each user a contact of the other and opens exactly one chat.
        Assert.True(await _chats.AcceptInviteAsync(pending[0].Id, me.Id));
        Assert.True(await _chats.DeclineInviteAsync(pending[1].Id));
        Assert.Empty(await _chats.GetPendingInvitesAsync(me.Id));
        Assert.Equal(friend.Id, Assert.Single(await _chats.GetContactsAsync(me.Id)).Id);
        Assert.Equal(me.Id, Assert.Single(await _chats.GetContactsAsync(friend.Id)).Id);
        Assert.Single(await _chats.GetChatsForUserAsync(me.Id));

        Assert.True(await _chats.RemoveContactAsync(me.Id, friend.Id));
        Assert.Empty(await _chats.GetContactsAsync(me.Id));

        // The stranger's invite was declined earlier, yet a new invite in the other direction is
        // still allowed.
        Assert.True(await _chats.SendInviteAsync(me.Id, stranger.Id));
        // A second invite while one is pending is refused.
        Assert.False(await _chats.SendInviteAsync(me.Id, stranger.Id));
        Assert.True(await _chats.RemoveInviteAsync(me.Id, stranger.Id));
        Assert.Empty(await _chats.GetPendingInvitesAsync(stranger.Id));
        // Withdrawing an invite that is already gone returns false.
        Assert.False(await _chats.RemoveInviteAsync(me.Id, stranger.Id));
    }

    [Fact]
    public async Task Blocks_and_reports()
    {
        var me = TestHost.NewUser();
        var pest = TestHost.NewUser("Pieter");

        Assert.True(await _chats.BlockUserAsync(me.Id, pest.Id));
        Assert.Equal(pest.Id, Assert.Single(await _chats.GetBlockedContactsAsync(me.Id)).Id);
        // While blocked, the blocked user cannot invite the blocker.
        Assert.False(await _chats.SendInviteAsync(pest.Id, me.Id));
        Assert.True(await _chats.UnblockUserAsync(me.Id, pest.Id));
        Assert.Empty(await _chats.GetBlockedContactsAsync(me.Id));

        Assert.True(await _chats.ReportUserAsync(me.Id, pest.Id, 0, "spam", "keeps inviting"));
        Assert.Contains(TestHost.Store.Reports, r => r.ReporterId == me.Id && r.Reason == "spam");
        // A report with an empty reason is refused.
        Assert.False(await _chats.ReportUserAsync(me.Id, pest.Id, 0, ""));
    }

    [Fact]
    public async Task Messages_are_sent_listed_counted_hidden_and_deleted()
    {
        var me = TestHost.NewUser();
        var friend = TestHost.NewUser("Sipho");
        var chat = await _chats.GetOrCreateChatBetweenUsersAsync(me.Id, friend.Id);
        // Asking from either side returns the same chat, so there is one chat per pair of users.
        Assert.Equal(chat.ChatId, (await _chats.GetOrCreateChatBetweenUsersAsync(friend.Id, me.Id)).ChatId);

        var text = new ChatMessageModel { ChatId = chat.ChatId, FromUserId = me.Id, ToUserId = friend.Id, Content = "hello", MessageMediaType = MediaType.Text };
        Assert.True(await _chats.SaveChatMessageAsync(text));
        // Saving fills in the server-assigned message id.
        Assert.True(text.ChatMessageId > 0);

        var photo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
        await File.WriteAllBytesAsync(photo, [1, 2, 3]);
        var media = new ChatMessageModel { ChatId = chat.ChatId, FromUserId = me.Id, ToUserId = friend.Id, MessageMediaType = MediaType.Image, MediaFilePath = photo };
        Assert.True(await _chats.SaveChatMessageAsync(media));
        // After upload, the local photo path is replaced by a server URL, the original file name
        // is kept, and the URL serves the same bytes.
        Assert.StartsWith(TestHost.Url, media.MediaFilePath);
        Assert.Equal(Path.GetFileName(photo), media.FileName);
        Assert.Equal([1, 2, 3], await new HttpClient().GetByteArrayAsync(media.MediaFilePath));

        Assert.Equal(2, await _chats.GetUnreadCountAsync(chat.ChatId, friend.Id));
        Assert.Equal(MediaType.Image, (await _chats.GetLastMessageAsync(chat.ChatId)).MessageMediaType);
        var read = await _chats.GetMessagesAsync(chat.ChatId, friend.Id, me.Id);
        // The image message has no text content, so it reads as null.
        Assert.Equal(["hello", null], read.Select(m => m.Content));
        // Reading the messages as the recipient marks them read, so the unread count drops from 2
        // to 0.
        Assert.Equal(0, await _chats.GetUnreadCountAsync(chat.ChatId, friend.Id));

        Assert.True(await _chats.HideChatForUserAsync(chat.ChatId, me.Id));
        // Hiding affects only the user who hid the chat; the other still sees both messages.
        Assert.Empty(await _chats.GetMessagesAsync(chat.ChatId, me.Id, friend.Id));
        Assert.Equal(2, (await _chats.GetMessagesAsync(chat.ChatId, friend.Id, me.Id)).Count);

        Assert.True(await _chats.DeleteMessagesForChatAsync(chat.ChatId));
        // With the messages deleted there is no last message, and the chat itself can then be
        // deleted.
        Assert.Null(await _chats.GetLastMessageAsync(chat.ChatId));
        Assert.True(await _chats.DeleteChatAsync(chat.ChatId));
        Assert.Empty(await _chats.GetChatsForUserAsync(friend.Id));
    }
}
