/*
 * Loads and sends the messages of one two-person chat. OnAppearing finds or creates the chat,
 * keeps it in _chat, then refills Messages from the server on every appearance. OnSendClicked adds
 * a new message to the list before saving it, and takes it back out with the typed text restored
 * if the save returns false or throws. Shown marks each message as the user's own or the contact's
 * by comparing it with the signed-in id stored in Preferences.
 */
using System.Collections.ObjectModel;
using LORNEZA.Data;
using LORNEZA.Models;
using LORNEZA.Services;

namespace LORNEZA;

/// <summary>
/// The conversation between the signed-in user and one contact. The chat is fetched, or made, on
/// first appearance when none is passed in.
/// </summary>
public partial class ChatPage : ContentPage
{
    private readonly ApiChatsService _apiChats = new();
    private readonly Users _contact;
    private ChatModel? _chat;

    public ObservableCollection<ChatMessageModel> Messages { get; } = new();

    public ChatPage(Users contact, ChatModel? chat)
    {
        InitializeComponent();
        _contact = contact;
        _chat = chat;
        Title = contact.DisplayName;
        BindingContext = this;
    }

    private static int LoggedInUserId => Preferences.Get("LoggedInUsersId", 0);

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            // ??= asks the server only while no chat is known, so a chat passed to the constructor
            // or found on an earlier appearance is reused.
            _chat ??= await _apiChats.GetOrCreateChatBetweenUsersAsync(LoggedInUserId, _contact.Id);
            if (_chat == null)
            {
                await DisplayAlert("Error", "Could not open this chat.", "OK");
                return;
            }

            var messages = await _apiChats.GetMessagesAsync(_chat.ChatId, LoggedInUserId, _contact.Id);
            // Clearing first keeps repeated appearances from doubling the list.
            Messages.Clear();
            foreach (var message in messages)
                Messages.Add(Shown(message));
        }
        catch (Exception)
        {
            await DisplayAlert("Error", "Could not load messages.", "OK");
        }
    }

    private ChatMessageModel Shown(ChatMessageModel message)
    {
        // The signed-in id is read from Preferences on each call; with no stored id it is 0.
        message.IsOutgoing = message.FromUserId == LoggedInUserId;
        message.SenderName = message.IsOutgoing ? "You" : _contact.Name;
        return message;
    }

    private async void OnSendClicked(object sender, EventArgs e)
    {
        var text = MessageEntry.Text?.Trim();
        // Blank input, or a chat that failed to open, sends nothing.
        if (string.IsNullOrEmpty(text) || _chat == null) return;

        var message = Shown(new ChatMessageModel
        {
            ChatId = _chat.ChatId,
            FromUserId = LoggedInUserId,
            ToUserId = _contact.Id,
            Content = text,
            MessageMediaType = MediaType.Text,
            ClientMessageId = Guid.NewGuid().ToString()
        });
        // Shown at once with the "Sending" tick; the tick moves on once the server has it.
        Messages.Add(message);
        MessageEntry.Text = string.Empty;

        try
        {
            if (await _apiChats.SaveChatMessageAsync(message))
            {
                message.Status = "Sent";
                return;
            }
        }
        catch (Exception)
        {
        }
        // Reached on a false result or an exception: the message is withdrawn and the text put
        // back so the person can try again.
        Messages.Remove(message);
        MessageEntry.Text = text;
        await DisplayAlert("Error", "Message not sent.", "OK");
    }
}
