/*
 * Builds the visual tree for one item of the my-videos feed in code and returns its root Grid.
 * Each child is added to a single Grid cell, so the order of adding sets the drawing order, and
 * the header added last sits on top. Per-item values such as IsLoading, Caption and LikeIcon bind
 * to the item's own BindingContext. Commands and the active-video seek state bind through the page
 * element named in PageContentName, reaching that element's BindingContext. Resources are searched
 * on root first, then on the application. Each call creates a fresh tree with its own NameScope.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace LORNEZA;

public partial class MyVideosPage : ContentPage
{
private sealed partial class MyVideosTemplateScope
{
/// <summary>
/// Name looked up on root to get the source object for every page-level binding.
/// </summary>
private const string PageContentName = "MyVideosPageContent";

internal object LoadDataTemplate()
{
// Looked up once per call, and every PageBinding made below shares this same object as its source.
object pageContent = root.FindByName(PageContentName);

// A path like "BindingContext.LikeCommand" resolves on pageContent's BindingContext rather than on
// the item. That lets one set of commands serve every item, while the paired "." CommandParameter
// bindings pass the item itself.
Binding PageBinding(string path) => new Binding(path, source: pageContent);

// A key in root.Resources takes precedence over the same key in the application resources, and
// null comes back when neither has it. Callers cast the result with "as", so a missing key or a
// value of the wrong type leaves them holding null.
object FindResource(string key)
{
if (root.Resources != null && root.Resources.TryGetValue(key, out object pageValue))
{
return pageValue;
}
if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out object appValue))
{
return appValue;
}
return null;
}

// No rows or columns are defined, so every child below shares one cell and lays over the previous
// ones.
Grid templateRoot = new Grid
{
BackgroundColor = Colors.Transparent
};
// The scope is attached to this item's root, so the "LikeButton" name registered later is local to
// each item and does not clash across items.
NameScope nameScope = new NameScope();
NameScope.SetNameScope(templateRoot, nameScope);

// Full-size tap surface that toggles playback
Grid tapSurface = new Grid
{
BackgroundColor = Colors.Transparent,
InputTransparent = false
};
// Tapping anywhere on the item that no later input-receiving child covers sends the item to
// TogglePlayCommand.
TapGestureRecognizer togglePlayTap = new TapGestureRecognizer();
togglePlayTap.SetBinding(TapGestureRecognizer.CommandProperty, PageBinding("BindingContext.TogglePlayCommand"));
togglePlayTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
tapSurface.GestureRecognizers.Add(togglePlayTap);
templateRoot.Children.Add(tapSurface);

// Loading overlay
Grid loadingOverlay = new Grid
{
BackgroundColor = Color.FromArgb("#CC000000"),
HorizontalOptions = LayoutOptions.FillAndExpand,
VerticalOptions = LayoutOptions.FillAndExpand,
InputTransparent = true
};
// The overlay is InputTransparent, so taps still pass through to the tap surface while IsLoading
// is true.
loadingOverlay.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading"));
VerticalStackLayout loadingStack = new VerticalStackLayout
{
HorizontalOptions = LayoutOptions.Center,
VerticalOptions = LayoutOptions.Center,
Spacing = 16
};
ActivityIndicator loadingIndicator = new ActivityIndicator
{
Color = Color.FromArgb("#A855F7"),
WidthRequest = 48,
HeightRequest = 48,
HorizontalOptions = LayoutOptions.Center
};
// IsRunning follows the same IsLoading value as the overlay's visibility, so the spinner runs only
// while it is shown.
loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
loadingStack.Children.Add(loadingIndicator);
loadingStack.Children.Add(new Label
{
Text = "Loading…",
FontSize = 12,
TextColor = Color.FromArgb("#A89BC2"),
HorizontalOptions = LayoutOptions.Center
});
loadingOverlay.Children.Add(loadingStack);
templateRoot.Children.Add(loadingOverlay);

// Error overlay
Border errorOverlay = new Border
{
BackgroundColor = Color.FromArgb("#AA000000"),
HorizontalOptions = LayoutOptions.FillAndExpand,
VerticalOptions = LayoutOptions.FillAndExpand,
StrokeThickness = 0
};
// Shown when the item's HasError is true, with ErrorMessage as its text. Unlike the loading
// overlay, it does not set InputTransparent.
errorOverlay.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasError"));
VerticalStackLayout errorStack = new VerticalStackLayout
{
HorizontalOptions = LayoutOptions.Center,
VerticalOptions = LayoutOptions.Center,
Spacing = 12
};
errorStack.Children.Add(new Image
{
Source = ImageSource.FromFile("ic_warning.png"),
WidthRequest = 36,
HeightRequest = 36,
HorizontalOptions = LayoutOptions.Center
});
Label errorLabel = new Label
{
TextColor = Color.FromArgb("#EC4899"),
FontSize = 14,
HorizontalOptions = LayoutOptions.Center,
HorizontalTextAlignment = TextAlignment.Center,
Margin = new Thickness(24, 0)
};
errorLabel.SetBinding(Label.TextProperty, new Binding("ErrorMessage"));
errorStack.Children.Add(errorLabel);
errorOverlay.Content = errorStack;
templateRoot.Children.Add(errorOverlay);

// Pause badge
Border pauseBadge = new Border
{
BackgroundColor = Color.FromArgb("#88000000"),
StrokeThickness = 0,
WidthRequest = 72,
HeightRequest = 72,
HorizontalOptions = LayoutOptions.Center,
VerticalOptions = LayoutOptions.Center,
StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(36) },
Content = new Image
{
Source = ImageSource.FromFile("ic_pause.png"),
WidthRequest = 36,
HeightRequest = 36,
HorizontalOptions = LayoutOptions.Center,
VerticalOptions = LayoutOptions.Center
}
};
// A centred 72×72 badge with corner radius 36, which makes it a circle, shown only while
// IsPauseIconVisible is true.
pauseBadge.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPauseIconVisible"));
templateRoot.Children.Add(pauseBadge);

// Bottom and top shading
templateRoot.Children.Add(new BoxView
{
VerticalOptions = LayoutOptions.End,
HeightRequest = 300,
InputTransparent = true,
Background = new LinearGradientBrush
{
StartPoint = new Point(0, 0),
EndPoint = new Point(0, 1),
GradientStops =
{
new GradientStop(Color.FromArgb("#00000000"), 0f),
new GradientStop(Color.FromArgb("#EE000000"), 1f)
}
}
});
// Top shading, 100 high, fades from a translucent black at its top edge to clear. The bottom
// shading before it, 300 high, fades from clear to near-opaque black. Both are InputTransparent,
// so they never block taps.
templateRoot.Children.Add(new BoxView
{
VerticalOptions = LayoutOptions.Start,
HeightRequest = 100,
InputTransparent = true,
Background = new LinearGradientBrush
{
StartPoint = new Point(0, 0),
EndPoint = new Point(0, 1),
GradientStops =
{
new GradientStop(Color.FromArgb("#88000000"), 0f),
new GradientStop(Color.FromArgb("#00000000"), 1f)
}
}
});

// Action rail
StackLayout actionRail = new StackLayout
{
Orientation = StackOrientation.Vertical,
VerticalOptions = LayoutOptions.Center,
HorizontalOptions = LayoutOptions.End,
Margin = new Thickness(0, 0, 10, 0),
Spacing = 18
};

// Groups the like button with its count label so the rail treats them as one entry.
StackLayout likeStack = new StackLayout
{
Spacing = 3,
HorizontalOptions = LayoutOptions.Center
};
// With CornerRadius 28 on a 56×56 button, the button is round.
ImageButton likeButton = new ImageButton
{
BackgroundColor = Colors.Transparent,
WidthRequest = 56,
HeightRequest = 56,
CornerRadius = 28,
Padding = new Thickness(8)
};
((INameScope)nameScope).RegisterName("LikeButton", likeButton);
// StyleId is filled only when unset, giving the button the same identifier as the name registered
// just above.
if (likeButton.StyleId == null)
{
likeButton.StyleId = "LikeButton";
}
// The icon comes from the item, while the command and its handling come from the page-level
// context.
likeButton.SetBinding(ImageButton.SourceProperty, new Binding("LikeIcon"));
likeButton.SetBinding(ImageButton.CommandProperty, PageBinding("BindingContext.LikeCommand"));
likeButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
likeStack.Children.Add(likeButton);
Label likesLabel = new Label
{
FontSize = 11,
FontAttributes = FontAttributes.Bold,
TextColor = Colors.White,
HorizontalOptions = LayoutOptions.Center
};
likesLabel.SetBinding(Label.TextProperty, new Binding("LikesCount"));
likeStack.Children.Add(likesLabel);
actionRail.Children.Add(likeStack);

// Same pattern as the like entry: a button bound to a page command with the item as parameter,
// above a count label bound to the item.
StackLayout commentStack = new StackLayout
{
Spacing = 3,
HorizontalOptions = LayoutOptions.Center
};
Button commentButton = new Button
{
BackgroundColor = Colors.Transparent,
WidthRequest = 56,
HeightRequest = 56,
CornerRadius = 28,
TextColor = Colors.White,
ImageSource = new FileImageSource { File = "ic_chat.png" }
};
commentButton.SetBinding(Button.CommandProperty, PageBinding("BindingContext.CommentCommand"));
commentButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
commentStack.Children.Add(commentButton);
Label commentsLabel = new Label
{
FontSize = 11,
FontAttributes = FontAttributes.Bold,
TextColor = Colors.White,
HorizontalOptions = LayoutOptions.Center
};
commentsLabel.SetBinding(Label.TextProperty, new Binding("CommentsCount"));
commentStack.Children.Add(commentsLabel);
actionRail.Children.Add(commentStack);

// Unlike the other rail buttons, this one passes the item's LocationCoordinate as its parameter
// instead of the whole item, and it is hidden whenever IsLocationAvailable is false.
Button mapButton = new Button
{
BackgroundColor = Colors.Transparent,
WidthRequest = 56,
HeightRequest = 56,
CornerRadius = 28,
TextColor = Colors.White,
ImageSource = new FileImageSource { File = "ic_map_pin.png" }
};
mapButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLocationAvailable"));
mapButton.SetBinding(Button.CommandProperty, PageBinding("BindingContext.OpenMapCommand"));
mapButton.SetBinding(Button.CommandParameterProperty, new Binding("LocationCoordinate"));
actionRail.Children.Add(mapButton);

// The delete control is a Border with a tap gesture rather than a button. Its tap sends the item
// to DeleteCommand, and the trash image sits inside its 10-unit padding.
Border deleteBorder = new Border
{
BackgroundColor = Color.FromArgb("#AA7F1D1D"),
Stroke = new SolidColorBrush(Color.FromArgb("#F43F5E")),
StrokeThickness = 1,
WidthRequest = 56,
HeightRequest = 56,
Padding = new Thickness(10),
StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(28) }
};
TapGestureRecognizer deleteTap = new TapGestureRecognizer();
deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, PageBinding("BindingContext.DeleteCommand"));
deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
deleteBorder.GestureRecognizers.Add(deleteTap);
deleteBorder.Content = new Image
{
Source = ImageSource.FromFile("ic_trash.png"),
WidthRequest = 24,
HeightRequest = 24,
HorizontalOptions = LayoutOptions.Center,
VerticalOptions = LayoutOptions.Center
};
actionRail.Children.Add(deleteBorder);
templateRoot.Children.Add(actionRail);

// Caption layer
AbsoluteLayout captionLayer = new AbsoluteLayout
{
HorizontalOptions = LayoutOptions.FillAndExpand,
VerticalOptions = LayoutOptions.FillAndExpand,
InputTransparent = true
};
// The caption layer is visible only according to the StringNotNullOrEmptyConverter resource
// applied to Caption. If that key is absent, FindResource yields null and the binding gets no
// converter.
captionLayer.SetBinding(VisualElement.IsVisibleProperty, new Binding("Caption", converter: FindResource("StringNotNullOrEmptyConverter") as IValueConverter));
Border captionBorder = new Border
{
Padding = new Thickness(14, 8),
StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) }
};
// Only X and Y are proportional, so CaptionLayoutBounds gives position as fractions and size in
// absolute units. For example, on a layer 400 wide with a caption 200 wide, X = 0.5 places the
// left edge at (400 − 200) × 0.5 = 100, which centres the caption.
AbsoluteLayout.SetLayoutFlags(captionBorder, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);
captionBorder.SetBinding(AbsoluteLayout.LayoutBoundsProperty, new Binding("CaptionLayoutBounds"));
captionBorder.SetBinding(VisualElement.BackgroundColorProperty, new Binding("CaptionBackgroundColor"));
captionBorder.SetBinding(Border.StrokeProperty, new Binding("CaptionBorderColor"));
captionBorder.SetBinding(Border.StrokeThicknessProperty, new Binding("CaptionBorderThickness"));
Label captionLabel = new Label
{
FontAttributes = FontAttributes.Bold,
HorizontalTextAlignment = TextAlignment.Center,
LineBreakMode = LineBreakMode.WordWrap,
MaxLines = 4
};
// Text, colour, size and shadow all come from the item, so each video can style its own caption.
// MaxLines caps the wrapped text at 4 lines.
captionLabel.SetBinding(Label.TextProperty, new Binding("Caption"));
captionLabel.SetBinding(Label.TextColorProperty, new Binding("CaptionTextColor"));
captionLabel.SetBinding(Label.FontSizeProperty, new Binding("CaptionFontSize"));
captionLabel.SetBinding(VisualElement.ShadowProperty, new Binding("CaptionShadow"));
captionBorder.Content = captionLabel;
captionLayer.Children.Add(captionBorder);
templateRoot.Children.Add(captionLayer);

// Author bar
Grid authorBar = new Grid
{
VerticalOptions = LayoutOptions.End,
Padding = new Thickness(14),
Margin = new Thickness(0, 0, 0, 70),
ColumnDefinitions =
{
new ColumnDefinition(GridLength.Auto),
new ColumnDefinition(GridLength.Star),
new ColumnDefinition(GridLength.Auto)
}
};
// A 52×52 border with radius 26 forms a circular avatar frame, and its stroke gradient runs
// diagonally from the top-left to the bottom-right.
Border avatarBorder = new Border
{
WidthRequest = 52,
HeightRequest = 52,
StrokeThickness = 2,
Padding = new Thickness(2),
VerticalOptions = LayoutOptions.Center,
StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(26) },
Stroke = new LinearGradientBrush
{
StartPoint = new Point(0, 0),
EndPoint = new Point(1, 1),
GradientStops =
{
new GradientStop(Color.FromArgb("#A855F7"), 0f),
new GradientStop(Color.FromArgb("#EC4899"), 1f)
}
}
};
Image avatarImage = new Image
{
Aspect = Aspect.AspectFill
};
avatarImage.SetBinding(Image.SourceProperty, new Binding("ProfilePicture"));
// Tapping the avatar sends the item to ProfileTappedCommand on the page-level context.
TapGestureRecognizer profileTap = new TapGestureRecognizer();
profileTap.SetBinding(TapGestureRecognizer.CommandProperty, PageBinding("BindingContext.ProfileTappedCommand"));
profileTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
avatarImage.GestureRecognizers.Add(profileTap);
avatarBorder.Content = avatarImage;
authorBar.Children.Add(avatarBorder);

StackLayout nameColumn = new StackLayout
{
Padding = new Thickness(12, 0),
Spacing = 2,
VerticalOptions = LayoutOptions.Center
};
// Column 1 is the star column, so the names take whatever width the avatar and upload columns
// leave. The avatar stays in the default column 0.
Grid.SetColumn(nameColumn, 1);
StackLayout nameRow = new StackLayout
{
Orientation = StackOrientation.Horizontal,
Spacing = 6
};
Label firstNameLabel = new Label
{
FontSize = 15,
FontAttributes = FontAttributes.Bold,
TextColor = Colors.White
};
firstNameLabel.SetBinding(Label.TextProperty, new Binding("UserFirstName"));
nameRow.Children.Add(firstNameLabel);
Label lastNameLabel = new Label
{
FontSize = 15,
TextColor = Color.FromArgb("#CCFFFFFF")
};
lastNameLabel.SetBinding(Label.TextProperty, new Binding("UserLastName"));
nameRow.Children.Add(lastNameLabel);
nameColumn.Children.Add(nameRow);
authorBar.Children.Add(nameColumn);

StackLayout uploadColumn = new StackLayout
{
HorizontalOptions = LayoutOptions.End,
VerticalOptions = LayoutOptions.Center,
Spacing = 0
};
// Right-hand Auto column, where the upload date and time stack vertically.
Grid.SetColumn(uploadColumn, 2);
Label uploadedDateLabel = new Label
{
FontSize = 10,
TextColor = Color.FromArgb("#AAFFFFFF")
};
uploadedDateLabel.SetBinding(Label.TextProperty, new Binding("UploadedDate"));
uploadColumn.Children.Add(uploadedDateLabel);
Label uploadedTimeLabel = new Label
{
FontSize = 10,
TextColor = Color.FromArgb("#AAFFFFFF")
};
uploadedTimeLabel.SetBinding(Label.TextProperty, new Binding("UploadedTime"));
uploadColumn.Children.Add(uploadedTimeLabel);
authorBar.Children.Add(uploadColumn);
templateRoot.Children.Add(authorBar);

// Playback bar
Border playbackBar = new Border
{
VerticalOptions = LayoutOptions.End,
HorizontalOptions = LayoutOptions.FillAndExpand,
BackgroundColor = Color.FromArgb("#CC000000"),
StrokeThickness = 0,
Padding = new Thickness(10, 6, 10, 10),
StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(0) }
};
// The play button and the time label size to content, and the slider fills the space between them,
// with 8 units between each column.
Grid playbackGrid = new Grid
{
ColumnDefinitions =
{
new ColumnDefinition(GridLength.Auto),
new ColumnDefinition(GridLength.Star),
new ColumnDefinition(GridLength.Auto)
},
ColumnSpacing = 8
};
// Shares TogglePlayCommand with the full-size tap surface, but its icon is bound to the item's
// PlayPauseIcon.
ImageButton playPauseButton = new ImageButton
{
BackgroundColor = Colors.Transparent,
WidthRequest = 36,
HeightRequest = 36,
Padding = new Thickness(4),
VerticalOptions = LayoutOptions.Center
};
playPauseButton.SetBinding(ImageButton.SourceProperty, new Binding("PlayPauseIcon"));
playPauseButton.SetBinding(ImageButton.CommandProperty, PageBinding("BindingContext.TogglePlayCommand"));
playPauseButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
playbackGrid.Children.Add(playPauseButton);

// The range is 0 to 1, so the bound SeekPosition is read as a fraction of the video's length
// rather than as a time.
Slider seekSlider = new Slider
{
Minimum = 0,
Maximum = 1,
MinimumTrackColor = Color.FromArgb("#A855F7"),
MaximumTrackColor = Color.FromArgb("#44FFFFFF"),
ThumbColor = Color.FromArgb("#EC4899"),
VerticalOptions = LayoutOptions.Center
};
Grid.SetColumn(seekSlider, 1);
// Bound to the page's ActiveVideoModel rather than to the item, so every item's slider shows the
// active video's position. Slider.Value binds two-way by default, so dragging writes back to
// SeekPosition.
seekSlider.SetBinding(Slider.ValueProperty, PageBinding("BindingContext.ActiveVideoModel.SeekPosition"));
// Drag start and end are handled by methods on root, subscribed once for each template instance
// that is created.
seekSlider.DragStarted += root.SeekSlider_DragStarted;
seekSlider.DragCompleted += root.SeekSlider_DragCompleted;
playbackGrid.Children.Add(seekSlider);

Label timeLabel = new Label
{
FontSize = 11,
TextColor = Color.FromArgb("#AAFFFFFF"),
VerticalOptions = LayoutOptions.Center,
WidthRequest = 70,
HorizontalTextAlignment = TextAlignment.End
};
Grid.SetColumn(timeLabel, 2);
// The time text also comes from ActiveVideoModel. A fixed width of 70 keeps the slider's width
// steady as the text length changes.
timeLabel.SetBinding(Label.TextProperty, PageBinding("BindingContext.ActiveVideoModel.TimeLabel"));
playbackGrid.Children.Add(timeLabel);
playbackBar.Content = playbackGrid;
templateRoot.Children.Add(playbackBar);

// Record button
Border recordBorder = new Border
{
BackgroundColor = Color.FromArgb("#55000000"),
Stroke = new SolidColorBrush(Color.FromArgb("#55A855F7")),
StrokeThickness = 1.5,
Padding = new Thickness(10),
VerticalOptions = LayoutOptions.End,
HorizontalOptions = LayoutOptions.Center,
Margin = new Thickness(0, 0, 0, 60),
StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(20) }
};
// The icon is fixed here rather than bound, unlike the play and like buttons.
ImageButton recordButton = new ImageButton
{
Source = ImageSource.FromFile("capture_icon.png"),
BackgroundColor = Colors.Transparent,
WidthRequest = 34,
HeightRequest = 34,
Padding = new Thickness(6)
};
// No CommandParameter is bound, so RecordVideoCommand receives none from this button, unlike the
// per-item commands.
recordButton.SetBinding(ImageButton.CommandProperty, PageBinding("BindingContext.RecordVideoCommand"));
recordBorder.Content = recordButton;
templateRoot.Children.Add(recordBorder);

// Header
Grid header = new Grid
{
VerticalOptions = LayoutOptions.Start,
HorizontalOptions = LayoutOptions.Fill,
Padding = new Thickness(14, 48, 14, 0),
ColumnDefinitions =
{
new ColumnDefinition(GridLength.Auto),
new ColumnDefinition(GridLength.Star),
new ColumnDefinition(GridLength.Auto)
}
};
// Takes its look from the GlassOverlay style. If that resource is missing, Style is set to null
// and no style applies.
Border backBorder = new Border
{
Style = FindResource("GlassOverlay") as Style
};
TapGestureRecognizer backTap = new TapGestureRecognizer();
// Back navigation uses root's Tapped event handler directly rather than a bound command.
backTap.Tapped += root.OnBackClicked;
backBorder.GestureRecognizers.Add(backTap);
backBorder.Content = new Image
{
Source = ImageSource.FromFile("ic_arrow_back.png"),
WidthRequest = 20,
HeightRequest = 20,
HorizontalOptions = LayoutOptions.Center,
VerticalOptions = LayoutOptions.Center
};
header.Children.Add(backBorder);

Border titleBorder = new Border
{
BackgroundColor = Color.FromArgb("#44000000"),
Stroke = new SolidColorBrush(Color.FromArgb("#33FFFFFF")),
StrokeThickness = 1,
Padding = new Thickness(12, 6),
HorizontalOptions = LayoutOptions.Center,
VerticalOptions = LayoutOptions.Center,
StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(16) },
Content = new Label
{
Text = "MY VIDEOS",
FontSize = 12,
FontAttributes = FontAttributes.Bold,
CharacterSpacing = 1.5,
TextColor = Color.FromArgb("#F0EAFA"),
HorizontalOptions = LayoutOptions.Center,
VerticalOptions = LayoutOptions.Center
}
};
// Placed in the star column and centred there, so the title stays mid-screen whatever the width of
// the back button.
Grid.SetColumn(titleBorder, 1);
header.Children.Add(titleBorder);
templateRoot.Children.Add(header);

// Returned as object, with the NameScope attached and all bindings waiting for the item's
// BindingContext.
return templateRoot;
}
}
}
