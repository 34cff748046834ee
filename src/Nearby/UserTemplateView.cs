/*
 * Builds, in code, the card for one nearby-search result. The three labels bind to NearbyUser
 * properties, so the card gets its data from the BindingContext it is given later. The Invite
 * button reads that same context when clicked and calls the hub's SendChatInvite with the
 * signed-in id and the row's user id. The hub is captured by the click handler, so every card
 * built from one call shares that connection.
 */
using Microsoft.AspNetCore.SignalR.Client;

namespace LORNEZA
{
    /// <summary>
    /// One row of the nearby search: the user's name, distance and presence, and an Invite button
    /// that sends a chat invite through the chat hub.
    /// </summary>
    public static class UserTemplateView
    {
        public static Frame BuildFrame(HubConnection hub)
        {
            var name = new Label { FontSize = 15, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#F0EAFA") };
            name.SetBinding(Label.TextProperty, nameof(NearbyUser.Name));
            var distance = new Label { FontSize = 12, TextColor = Color.FromArgb("#A89BC2") };
            distance.SetBinding(Label.TextProperty, nameof(NearbyUser.FormattedDistance));
            var presence = new Label { FontSize = 12, TextColor = Color.FromArgb("#5C5178") };
            presence.SetBinding(Label.TextProperty, nameof(NearbyUser.Presence));

            var invite = new Button
            {
                Text = "Invite",
                BackgroundColor = Color.FromArgb("#7C3AED"),
                TextColor = Colors.White,
                CornerRadius = 12,
                FontSize = 12,
                Padding = new Thickness(12, 4),
                VerticalOptions = LayoutOptions.Center
            };
            invite.Clicked += async (s, e) =>
            {
                // A card not yet bound to a NearbyUser ignores the click.
                if (invite.BindingContext is not NearbyUser user) return;
                // Disabled during the call so a second tap cannot send a second invite. It stays
                // disabled after any reply, true or false, and is re-enabled only when the call
                // throws, so the person can try again.
                invite.IsEnabled = false;
                try
                {
                    var sent = await hub.InvokeAsync<bool>("SendChatInvite", Preferences.Get("LoggedInUsersId", 0), user.UserId);
                    invite.Text = sent ? "Invited" : "Failed";
                }
                catch (Exception)
                {
                    invite.Text = "Failed";
                    invite.IsEnabled = true;
                }
            };

            // The star column gives the labels all spare width; the Auto column fits the button at
            // the right.
            var row = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }, ColumnSpacing = 12 };
            row.Children.Add(new VerticalStackLayout { Spacing = 2, Children = { name, distance, presence } });
            Grid.SetColumn(invite, 1);
            row.Children.Add(invite);

            return new Frame
            {
                BackgroundColor = Color.FromArgb("#110D1E"),
                BorderColor = Color.FromArgb("#2D2450"),
                CornerRadius = 16,
                Padding = new Thickness(14),
                Margin = new Thickness(0, 6),
                HasShadow = false,
                Content = row
            };
        }
    }
}
