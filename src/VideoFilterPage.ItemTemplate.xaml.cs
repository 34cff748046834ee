/*
 * Builds, entirely in code, the visual tree for one video item. It is a full-size Grid whose
 * children share one cell: a tap surface at the bottom, then loading, error and pause overlays,
 * shading, side action buttons, a positioned caption, uploader details, seek controls, a record
 * button and a top bar. LoadDataTemplate creates a fresh tree on each call, and FindResource
 * resolves the converter and style it needs from the page's resources, then the application's.
 * Per-item values bind to the item's own binding context. Commands and seek state bind through the
 * element named "VideoFilterPageContent" to that element's binding context, so every item sends
 * its actions to one shared object. Slider drags and the back tap go to handlers on root.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace LORNEZA;

public partial class VideoFilterPage : ContentPage
{
	private sealed partial class DataTemplateScope
	{
		/// <summary>
		/// Returns a new Grid on each call, so each item gets its own controls and name scope; the
		/// return type is object, but the value is always templateRoot. Children are added without
		/// a row or column, so all of them share cell 0,0 and later children draw over earlier
		/// ones: the order of adding is the stacking order.
		/// </summary>
		internal object LoadDataTemplate()
		{
			// Looked up by name on root each time a tree is built. It is the source for every
			// binding whose path starts with "BindingContext.", which reads that element's binding
			// context rather than the item's. Bindings without a source resolve against the item
			// the template is bound to.
			var pageContent = root.FindByName("VideoFilterPageContent");

			var templateRoot = new Grid
			{
				BackgroundColor = Colors.Transparent
			};
			// A separate name scope for each built tree lets "LikeButton" be registered in every
			// item without clashing between items or with the page's own names.
			var nameScope = new NameScope();
			NameScope.SetNameScope(templateRoot, nameScope);

			// Tap surface that toggles playback
			var tapSurface = new Grid
			{
				BackgroundColor = Colors.Transparent,
				InputTransparent = false
			};
			// A tap that reaches this surface runs the shared toggle-play command; the "."
			// parameter binding hands it the item itself, so one command can tell which video was
			// tapped.
			var togglePlayTap = new TapGestureRecognizer();
			togglePlayTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.TogglePlayCommand", source: pageContent));
			togglePlayTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			tapSurface.GestureRecognizers.Add(togglePlayTap);
			// Added first so it sits beneath every other child; the layers marked InputTransparent
			// let taps fall through to it.
			templateRoot.Children.Add(tapSurface);

			// Loading overlay
			var loadingOverlay = new Grid
			{
				BackgroundColor = new Color(0f, 0f, 0f, 0.8f),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				InputTransparent = true
			};
			// Visible only while the item's IsLoading is true; the indicator below spins on the
			// same flag, so both start and stop together.
			loadingOverlay.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading"));
			var loadingStack = new VerticalStackLayout
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Spacing = 16d
			};
			var loadingIndicator = new ActivityIndicator
			{
				Color = Color.FromArgb("#A855F7"),
				WidthRequest = 48d,
				HeightRequest = 48d,
				HorizontalOptions = LayoutOptions.Center
			};
			loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
			loadingStack.Children.Add(loadingIndicator);
			loadingStack.Children.Add(new Label
			{
				Text = "Loading…",
				FontSize = 12d,
				TextColor = Color.FromArgb("#A89BC2"),
				HorizontalOptions = LayoutOptions.Center
			});
			loadingOverlay.Children.Add(loadingStack);
			templateRoot.Children.Add(loadingOverlay);

			// Error overlay
			var errorOverlay = new Border
			{
				BackgroundColor = new Color(0f, 0f, 0f, 0.6666667f),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				StrokeThickness = 0d
			};
			// Shown while the item's HasError is true, with ErrorMessage as its text. It can be
			// visible at the same time as the loading overlay, and because it is added later it
			// draws on top of it.
			errorOverlay.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasError"));
			var errorStack = new VerticalStackLayout
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Spacing = 12d
			};
			errorStack.Children.Add(new Image
			{
				Source = ImageSource.FromFile("ic_warning.png"),
				WidthRequest = 36d,
				HeightRequest = 36d,
				HorizontalOptions = LayoutOptions.Center
			});
			var errorLabel = new Label
			{
				TextColor = Color.FromArgb("#EC4899"),
				FontSize = 14d,
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(24d, 0d)
			};
			errorLabel.SetBinding(Label.TextProperty, new Binding("ErrorMessage"));
			errorStack.Children.Add(errorLabel);
			errorOverlay.Content = errorStack;
			templateRoot.Children.Add(errorOverlay);

			// Pause badge
			var pauseIconContainer = new Border
			{
				BackgroundColor = new Color(0f, 0f, 0f, 0.53333336f),
				StrokeThickness = 0d,
				WidthRequest = 72d,
				HeightRequest = 72d,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(36d) },
				Content = new Image
				{
					Source = ImageSource.FromFile("ic_pause.png"),
					WidthRequest = 36d,
					HeightRequest = 36d,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				}
			};
			// Visibility follows the item's IsPauseIconVisible; nothing in this tree sets that
			// value, so the item decides when the badge appears.
			pauseIconContainer.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPauseIconVisible"));
			templateRoot.Children.Add(pauseIconContainer);

			// Bottom shading
			templateRoot.Children.Add(new BoxView
			{
				VerticalOptions = LayoutOptions.End,
				HeightRequest = 300d,
				InputTransparent = true,
				Background = new LinearGradientBrush
				{
					StartPoint = new Point(0d, 0d),
					EndPoint = new Point(0d, 1d),
					GradientStops =
					{
						new GradientStop(new Color(0f, 0f, 0f, 0f), 0f),
						new GradientStop(new Color(0f, 0f, 0f, 0.93333334f), 1f)
					}
				}
			});

			// Top shading
			templateRoot.Children.Add(new BoxView
			{
				VerticalOptions = LayoutOptions.Start,
				HeightRequest = 100d,
				InputTransparent = true,
				Background = new LinearGradientBrush
				{
					StartPoint = new Point(0d, 0d),
					EndPoint = new Point(0d, 1d),
					GradientStops =
					{
						new GradientStop(new Color(0f, 0f, 0f, 0.53333336f), 0f),
						new GradientStop(new Color(0f, 0f, 0f, 0f), 1f)
					}
				}
			});

			// Action buttons
			var actionButtons = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				Margin = new Thickness(0d, 0d, 10d, 0d),
				Spacing = 18d
			};

			var likeActionStack = new StackLayout
			{
				Spacing = 3d,
				HorizontalOptions = LayoutOptions.Center
			};
			// A corner radius of 28 is half the 56-unit width and height, which makes the button
			// round; the comment and map buttons use the same ratio.
			var likeButton = new ImageButton
			{
				BackgroundColor = Colors.Transparent,
				WidthRequest = 56d,
				HeightRequest = 56d,
				CornerRadius = 28,
				Padding = new Thickness(8d)
			};
			((INameScope)nameScope).RegisterName("LikeButton", likeButton);
			// StyleId takes the registered name only if nothing has set it yet, which keeps the
			// two identifiers equal.
			if (likeButton.StyleId == null) {
				likeButton.StyleId = "LikeButton";
			}
			// The icon comes from the item's LikeIcon, so the item decides how the liked and
			// unliked states look; the command lives on the shared context and receives the item
			// as its parameter.
			likeButton.SetBinding(ImageButton.SourceProperty, new Binding("LikeIcon"));
			likeButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.LikeCommand", source: pageContent));
			likeButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
			likeActionStack.Children.Add(likeButton);
			var likeCount = new Label
			{
				FontSize = 11d,
				FontAttributes = FontAttributes.Bold,
				TextColor = Colors.White,
				HorizontalOptions = LayoutOptions.Center
			};
			// LikesCount is shown as given, so any formatting of the number has to happen in the
			// item.
			likeCount.SetBinding(Label.TextProperty, new Binding("LikesCount"));
			likeActionStack.Children.Add(likeCount);
			actionButtons.Children.Add(likeActionStack);

			var commentActionStack = new StackLayout
			{
				Spacing = 3d,
				HorizontalOptions = LayoutOptions.Center
			};
			var commentButton = new Button
			{
				BackgroundColor = Colors.Transparent,
				WidthRequest = 56d,
				HeightRequest = 56d,
				CornerRadius = 28,
				TextColor = Colors.White
			};
			commentButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.CommentCommand", source: pageContent));
			commentButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
			// The comment icon is a fixed file rather than a binding, unlike the like button,
			// whose icon changes.
			commentButton.ImageSource = new FileImageSource { File = "ic_chat.png" };
			commentActionStack.Children.Add(commentButton);
			var commentCount = new Label
			{
				FontSize = 11d,
				FontAttributes = FontAttributes.Bold,
				TextColor = Colors.White,
				HorizontalOptions = LayoutOptions.Center
			};
			commentCount.SetBinding(Label.TextProperty, new Binding("CommentsCount"));
			commentActionStack.Children.Add(commentCount);
			actionButtons.Children.Add(commentActionStack);

			var mapButton = new Button
			{
				BackgroundColor = Colors.Transparent,
				WidthRequest = 56d,
				HeightRequest = 56d,
				CornerRadius = 28,
				TextColor = Colors.White
			};
			// Hidden while the item's IsLocationAvailable is false, so OpenMapCommand can only be
			// reached from items that report a location.
			mapButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLocationAvailable"));
			mapButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.OpenMapCommand", source: pageContent));
			// Unlike the other actions, the map command receives the item's LocationCoordinate
			// value rather than the item itself.
			mapButton.SetBinding(Button.CommandParameterProperty, new Binding("LocationCoordinate"));
			mapButton.ImageSource = new FileImageSource { File = "ic_map_pin.png" };
			actionButtons.Children.Add(mapButton);
			templateRoot.Children.Add(actionButtons);

			// Caption overlay
			var captionOverlayLayout = new AbsoluteLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				InputTransparent = true
			};
			// Hides the whole caption layer when the converter judges Caption empty. FindResource
			// throws if the converter key is in neither the page's nor the application's
			// resources, and that aborts the whole build.
			captionOverlayLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("Caption", converter: (IValueConverter)FindResource("StringNotNullOrEmptyConverter")));
			var captionBorder = new Border
			{
				Padding = new Thickness(14d, 8d),
				StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10d) }
			};
			// With PositionProportional, the X and Y of CaptionLayoutBounds are fractions of the
			// free space, while width and height stay in device-independent units. For a 400-wide
			// layout and a 200-wide caption, X 0.5 gives (400 − 200) × 0.5 = 100, which centres
			// it; X 0 puts it at the left edge and X 1 at the right.
			AbsoluteLayout.SetLayoutFlags(captionBorder, AbsoluteLayoutFlags.PositionProportional);
			// Bounds, colours, stroke, font size and shadow all come from the item, so each video
			// can place and style its caption differently. The parent layer is input-transparent,
			// and by default that cascades to the caption, so taps on it reach the tap surface.
			captionBorder.SetBinding(AbsoluteLayout.LayoutBoundsProperty, new Binding("CaptionLayoutBounds"));
			captionBorder.SetBinding(VisualElement.BackgroundColorProperty, new Binding("CaptionBackgroundColor"));
			captionBorder.SetBinding(Border.StrokeProperty, new Binding("CaptionBorderColor"));
			captionBorder.SetBinding(Border.StrokeThicknessProperty, new Binding("CaptionBorderThickness"));
			var captionLabel = new Label
			{
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				LineBreakMode = LineBreakMode.WordWrap,
				MaxLines = 4
			};
			// MaxLines is 4 and wrapping is by word, so a longer caption is cut after four lines.
			captionLabel.SetBinding(Label.TextProperty, new Binding("Caption"));
			captionLabel.SetBinding(Label.TextColorProperty, new Binding("CaptionTextColor"));
			captionLabel.SetBinding(Label.FontSizeProperty, new Binding("CaptionFontSize"));
			captionLabel.SetBinding(VisualElement.ShadowProperty, new Binding("CaptionShadow"));
			captionBorder.Content = captionLabel;
			captionOverlayLayout.Children.Add(captionBorder);
			templateRoot.Children.Add(captionOverlayLayout);

			// Uploader info
			var userInfoGrid = new Grid
			{
				VerticalOptions = LayoutOptions.End,
				Padding = new Thickness(14d),
				Margin = new Thickness(0d, 0d, 0d, 70d),
				ColumnDefinitions = new ColumnDefinitionCollection(
					new ColumnDefinition(GridLength.Auto),
					new ColumnDefinition(GridLength.Star),
					new ColumnDefinition(GridLength.Auto))
			};

			// A corner radius of 26 is half the 52-unit size, which makes the avatar frame a
			// circle around the image.
			var profileAvatarBorder = new Border
			{
				WidthRequest = 52d,
				HeightRequest = 52d,
				StrokeThickness = 2d,
				Padding = new Thickness(2d),
				VerticalOptions = LayoutOptions.Center,
				StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(26d) },
				Stroke = new LinearGradientBrush
				{
					StartPoint = new Point(0d, 0d),
					EndPoint = new Point(1d, 1d),
					GradientStops =
					{
						new GradientStop(Color.FromArgb("#A855F7"), 0f),
						new GradientStop(Color.FromArgb("#EC4899"), 1f)
					}
				}
			};
			var profileImage = new Image
			{
				Aspect = Aspect.AspectFill
			};
			profileImage.SetBinding(Image.SourceProperty, new Binding("ProfilePicture"));
			// Only a tap on the avatar image, not on the names, runs ProfileTappedCommand on the
			// shared context, with the item as its parameter.
			var profileTap = new TapGestureRecognizer();
			profileTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ProfileTappedCommand", source: pageContent));
			profileTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			profileImage.GestureRecognizers.Add(profileTap);
			profileAvatarBorder.Content = profileImage;
			userInfoGrid.Children.Add(profileAvatarBorder);

			var userInfoStack = new StackLayout
			{
				Padding = new Thickness(12d, 0d),
				Spacing = 2d,
				VerticalOptions = LayoutOptions.Center
			};
			// The columns are Auto, Star, Auto. The avatar stays in column 0 by default, the names
			// take the remaining width, and the upload date and time sit at the right in column 2.
			Grid.SetColumn(userInfoStack, 1);
			var userNameStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 6d
			};
			var userFirstNameLabel = new Label
			{
				FontSize = 15d,
				FontAttributes = FontAttributes.Bold,
				TextColor = Colors.White
			};
			userFirstNameLabel.SetBinding(Label.TextProperty, new Binding("UserFirstName"));
			userNameStack.Children.Add(userFirstNameLabel);
			var userLastNameLabel = new Label
			{
				FontSize = 15d,
				TextColor = new Color(1f, 1f, 1f, 0.8f)
			};
			userLastNameLabel.SetBinding(Label.TextProperty, new Binding("UserLastName"));
			userNameStack.Children.Add(userLastNameLabel);
			userInfoStack.Children.Add(userNameStack);
			userInfoGrid.Children.Add(userInfoStack);

			var uploadedAtStack = new StackLayout
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				Spacing = 0d
			};
			Grid.SetColumn(uploadedAtStack, 2);
			var uploadedDateLabel = new Label
			{
				FontSize = 10d,
				TextColor = new Color(1f, 1f, 1f, 0.6666667f)
			};
			uploadedDateLabel.SetBinding(Label.TextProperty, new Binding("UploadedDate"));
			uploadedAtStack.Children.Add(uploadedDateLabel);
			var uploadedTimeLabel = new Label
			{
				FontSize = 10d,
				TextColor = new Color(1f, 1f, 1f, 0.6666667f)
			};
			uploadedTimeLabel.SetBinding(Label.TextProperty, new Binding("UploadedTime"));
			uploadedAtStack.Children.Add(uploadedTimeLabel);
			userInfoGrid.Children.Add(uploadedAtStack);
			templateRoot.Children.Add(userInfoGrid);

			// Player controls
			var playerControlsContainer = new Border
			{
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = new Color(0f, 0f, 0f, 0.8f),
				StrokeThickness = 0d,
				Padding = new Thickness(10d, 6d, 10d, 10d),
				StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(0d) }
			};
			// Uses the same Auto, Star, Auto pattern: the play/pause button, then the slider
			// taking all leftover width, then the time label, with 8 units between columns.
			var timingGrid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitionCollection(
					new ColumnDefinition(GridLength.Auto),
					new ColumnDefinition(GridLength.Star),
					new ColumnDefinition(GridLength.Auto)),
				ColumnSpacing = 8d
			};

			var playPauseButton = new ImageButton
			{
				BackgroundColor = Colors.Transparent,
				WidthRequest = 36d,
				HeightRequest = 36d,
				Padding = new Thickness(4d),
				VerticalOptions = LayoutOptions.Center
			};
			// The icon follows the item's PlayPauseIcon, while the command is the same
			// TogglePlayCommand as the full-size tap surface, so both paths toggle the same item.
			playPauseButton.SetBinding(ImageButton.SourceProperty, new Binding("PlayPauseIcon"));
			playPauseButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.TogglePlayCommand", source: pageContent));
			playPauseButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
			timingGrid.Children.Add(playPauseButton);

			// The 0 to 1 range means SeekPosition is read as a fraction of the video: a value of
			// 0.25 puts the thumb a quarter of the way along the track.
			var videoSlider = new Slider
			{
				Minimum = 0d,
				Maximum = 1d
			};
			Grid.SetColumn(videoSlider, 1);
			// Bound to the shared context's ActiveVideoModel rather than the item, so every built
			// item shows the active video's position. Slider.Value binds two-way by default, so
			// moving the thumb writes back into SeekPosition.
			videoSlider.SetBinding(Slider.ValueProperty, new Binding("BindingContext.ActiveVideoModel.SeekPosition", source: pageContent));
			videoSlider.MinimumTrackColor = Color.FromArgb("#A855F7");
			videoSlider.MaximumTrackColor = new Color(1f, 1f, 1f, 0.26666668f);
			videoSlider.ThumbColor = Color.FromArgb("#EC4899");
			videoSlider.VerticalOptions = LayoutOptions.Center;
			// Drag start and end go to handlers on root; they are attached once per built tree, so
			// each item's slider subscribes on its own.
			videoSlider.DragStarted += root.SeekSlider_DragStarted;
			videoSlider.DragCompleted += root.SeekSlider_DragCompleted;
			timingGrid.Children.Add(videoSlider);

			var playTimingLabel = new Label();
			Grid.SetColumn(playTimingLabel, 2);
			// Also read from ActiveVideoModel, so the time text matches the slider; the 70-unit
			// WidthRequest keeps the Auto column from resizing as the text changes.
			playTimingLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.ActiveVideoModel.TimeLabel", source: pageContent));
			playTimingLabel.FontSize = 11d;
			playTimingLabel.TextColor = new Color(1f, 1f, 1f, 0.6666667f);
			playTimingLabel.VerticalOptions = LayoutOptions.Center;
			playTimingLabel.WidthRequest = 70d;
			playTimingLabel.HorizontalTextAlignment = TextAlignment.End;
			timingGrid.Children.Add(playTimingLabel);
			playerControlsContainer.Content = timingGrid;
			templateRoot.Children.Add(playerControlsContainer);

			// Record button
			var captureContainer = new Border
			{
				BackgroundColor = new Color(0f, 0f, 0f, 0.33333334f),
				Stroke = new SolidColorBrush(new Color(0.65882355f, 0.33333334f, 0.96862745f, 0.33333334f)),
				StrokeThickness = 1.5,
				Padding = new Thickness(10d),
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.Center,
				Margin = new Thickness(0d, 0d, 0d, 60d),
				StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(20d) }
			};
			var captureVideoButton = new ImageButton
			{
				Source = ImageSource.FromFile("capture_icon.png"),
				BackgroundColor = Colors.Transparent,
				WidthRequest = 34d,
				HeightRequest = 34d,
				Padding = new Thickness(6d)
			};
			// No command parameter is bound, so RecordVideoCommand runs without knowing which item
			// it came from.
			captureVideoButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.RecordVideoCommand", source: pageContent));
			captureContainer.Content = captureVideoButton;
			templateRoot.Children.Add(captureContainer);

			// Top bar
			var topBar = new Grid
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Fill,
				Padding = new Thickness(14d, 48d, 14d, 0d),
				ColumnDefinitions = new ColumnDefinitionCollection(
					new ColumnDefinition(GridLength.Auto),
					new ColumnDefinition(GridLength.Star),
					new ColumnDefinition(GridLength.Auto))
			};
			// The GlassOverlay style is looked up each time a tree is built; a missing key throws
			// from FindResource.
			var backButton = new Border
			{
				Style = (Style)FindResource("GlassOverlay")
			};
			var backTap = new TapGestureRecognizer();
			// The back action uses a Tapped event handler on root instead of a command binding, so
			// it does not depend on the shared context.
			backTap.Tapped += root.OnBackClicked;
			backButton.GestureRecognizers.Add(backTap);
			backButton.Content = new Image
			{
				Source = ImageSource.FromFile("ic_arrow_back.png"),
				WidthRequest = 20d,
				HeightRequest = 20d,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			topBar.Children.Add(backButton);

			var titleBorder = new Border
			{
				BackgroundColor = new Color(0f, 0f, 0f, 0.26666668f),
				Stroke = new SolidColorBrush(new Color(1f, 1f, 1f, 0.2f)),
				StrokeThickness = 1d,
				Padding = new Thickness(12d, 6d),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(16d) }
			};
			Grid.SetColumn(titleBorder, 1);
			var pageTitleLabel = new Label
			{
				FontSize = 12d,
				FontAttributes = FontAttributes.Bold,
				CharacterSpacing = 1.5,
				TextColor = Color.FromArgb("#F0EAFA"),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			// PageTitle is read from each item, so the title in the top bar can differ from one
			// item to the next.
			pageTitleLabel.SetBinding(Label.TextProperty, new Binding("PageTitle"));
			titleBorder.Content = pageTitleLabel;
			topBar.Children.Add(titleBorder);
			templateRoot.Children.Add(topBar);

			// Only the root Grid is returned; the controls are reached through it, or through its
			// name scope for the like button.
			return templateRoot;
		}

		/// <summary>
		/// Looks a key up in two steps, first in the page's own resources and then in the
		/// application's, so a page key hides an application key with the same name.
		/// </summary>
		private object FindResource(string key)
		{
			if (root.Resources.TryGetValue(key, out var value)) {
				return value;
			}
			// The null check covers running without a current application; the lookup then falls
			// through to the exception.
			if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value)) {
				return value;
			}
			// LoadDataTemplate does not catch this, so an unknown key fails the whole build rather
			// than leaving one property unset.
			throw new KeyNotFoundException($"StaticResource not found for key {key}");
		}
	}
}
