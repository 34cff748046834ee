/*
 * Shows a vertical, distance-filtered video feed in which one shared MediaElement sits under a
 * transparent CarouselView, with a filter panel, an upload bar and an alert overlay layered above
 * it, all bound to a VideoFilterViewModel. Swiping changes the carousel position, the handler sets
 * the view model's CurrentVideo, and that property change calls PlayCurrent. PlayCurrent points
 * the player at a cached file or the remote URL and prefetches the next two videos. The player's
 * open and fail events write loading and error state back onto the current item. Buttons and alert
 * taps forward to the view model.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using LORNEZA.Converters;
using LORNEZA.Helpers;
using LORNEZA.Models;
using LORNEZA.Services;
using LORNEZA.ViewModels;

namespace LORNEZA;

public partial class VideoFilterPage : ContentPage
{
    private VideoFilterPage VideoFilterPageContent;
    private MediaElement GlobalPlayer;
    private CarouselView VideoCarousel;
    private Picker DistancePicker;

    /// <summary>
    /// Resolved during field initialization, so it exists before the constructor body runs.
    /// </summary>
    private readonly VideoPrefetchService _prefetch = ServiceHelper.GetService<VideoPrefetchService>();
    public VideoFilterPage()
    {
        // Must run first: it creates GlobalPlayer, VideoCarousel and DistancePicker, which every
        // handler below dereferences.
        InitializeComponent();

        // The item template finds the page's binding context through this name.
        var names = new NameScope();
        NameScope.SetNameScope(this, names);
        ((INameScope)names).RegisterName(nameof(VideoFilterPageContent), VideoFilterPageContent);

        var vm = new VideoFilterViewModel();
        // The picker starts at SelectedIndex -1, so this seeds null until the user picks.
        vm.SelectedDistance = DistancePicker.SelectedItem as string;
        DistancePicker.SelectedIndexChanged += (s, e) => vm.SelectedDistance = DistancePicker.SelectedItem as string;
        vm.PropertyChanged += (s, e) =>
        {
            // Only CurrentVideo changes restart playback; other properties are ignored.
            if (e.PropertyName == nameof(VideoFilterViewModel.CurrentVideo)) PlayCurrent(vm);
        };
        // Whenever the list is replaced (a filter, a reset, the reload after an upload) the carousel
        // goes back to its first video, the one the view model plays. An empty list shows the empty
        // view instead.
        VideoCarousel.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(ItemsView.ItemsSource) && VideoCarousel.ItemsSource?.Cast<object>().Any() == true)
                VideoCarousel.ScrollTo(0, animate: false);
        };
        GlobalPlayer.MediaOpened += (s, e) => { if (vm.CurrentVideo != null) vm.CurrentVideo.IsLoading = false; };
        // Clears loading and flags the current item so its template can show the message; with no
        // current video the failure is dropped.
        GlobalPlayer.MediaFailed += (s, e) =>
        {
            if (vm.CurrentVideo == null) return;
            vm.CurrentVideo.IsLoading = false;
            vm.CurrentVideo.ErrorMessage = "This video can't be played right now.";
            vm.CurrentVideo.HasError = true;
        };
        vm.AttachTo(this, GlobalPlayer);
        BindingContext = vm;
        // Not awaited, so the constructor returns before the list arrives.
        _ = vm.LoadAsync();
    }

    /// <summary>
    /// Plays the current video, from the prefetch cache when it is there, and prefetches the next
    /// two.
    /// </summary>
    private void PlayCurrent(VideoFilterViewModel vm)
    {
        var video = vm.CurrentVideo;
        if (video == null)
        {
            GlobalPlayer.Stop();
            return;
        }
        // Falls back to streaming the URL when the prefetch cache has no local file.
        GlobalPlayer.Source = _prefetch.GetLocalPathIfCached(video.VideoUrl) ?? video.VideoUrl;
        GlobalPlayer.Play();

        // With list [A, B, C, D] and current B, next is [C, D]; at D it is empty; if the current
        // item isn't found, SkipWhile consumes everything and next is empty.
        var next = vm.DisplayVideolist.SkipWhile(v => v != video).Skip(1).Take(2).Select(v => v.VideoUrl).ToList();
        // Drops prefetches outside the upcoming pair, so work follows the viewer's position.
        _prefetch.CancelAllExcept(next);
        foreach (var url in next)
            _prefetch.PrefetchInBackground(url);
    }

    private void SeekSlider_DragStarted(object? sender, EventArgs e)
    {
        if (BindingContext is VideoFilterViewModel vm) vm.ActiveVideoModel.IsSeeking = true;
    }

    private async void SeekSlider_DragCompleted(object? sender, EventArgs e)
    {
        if (BindingContext is VideoFilterViewModel vm) await vm.ActiveVideoModel.SeekAsync();
    }

    private async void OnBackClicked(object? sender, TappedEventArgs e)
    {
        await Navigation.PopAsync();
    }

    private sealed partial class DataTemplateScope
    {
        internal VideoFilterPage root = null!;
    }

    /// <summary>
    /// Z order, bottom to top: player 0, carousel 1, filter panel 2, upload bar 3, alert overlay
    /// 50.
    /// </summary>
    private void InitializeComponent()
    {
        VideoFilterPageContent = this;

        var inverseBoolConverter = new InverseBoolConverter();

        // Resources

        var themedOverlayPanel = new Style(typeof(Border))
        {
            Setters =
            {
                new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromArgb("#110D1E") },
                new Setter { Property = Border.StrokeThicknessProperty, Value = 1.5 },
                new Setter { Property = Border.PaddingProperty, Value = new Thickness(0) },
                new Setter { Property = Border.StrokeShapeProperty, Value = new RoundRectangle { CornerRadius = new CornerRadius(22) } },
                new Setter
                {
                    Property = VisualElement.ShadowProperty,
                    Value = new Shadow
                    {
                        Brush = new SolidColorBrush(Colors.Black),
                        Offset = new Point(0, 8),
                        Radius = 32f,
                        Opacity = 0.75f
                    }
                }
            }
        };

        var overlayTitle = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.FontSizeProperty, Value = 18d },
                new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                new Setter { Property = Label.TextColorProperty, Value = Color.FromArgb("#F0EAFA") },
                new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 4) }
            }
        };

        var overlayMessage = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.FontSizeProperty, Value = 13d },
                new Setter { Property = Label.TextColorProperty, Value = Color.FromArgb("#A89BC2") },
                new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center }
            }
        };

        var overlayPrimaryBtn = new Style(typeof(Border))
        {
            Setters =
            {
                new Setter { Property = Border.StrokeThicknessProperty, Value = 0d },
                new Setter { Property = Border.PaddingProperty, Value = new Thickness(0, 14) },
                new Setter { Property = Border.StrokeShapeProperty, Value = new RoundRectangle { CornerRadius = new CornerRadius(13) } },
                new Setter
                {
                    Property = VisualElement.BackgroundProperty,
                    Value = new LinearGradientBrush
                    {
                        StartPoint = new Point(0, 0),
                        EndPoint = new Point(1, 1),
                        GradientStops =
                        {
                            new GradientStop(Color.FromArgb("#7C3AED"), 0f),
                            new GradientStop(Color.FromArgb("#A855F7"), 1f)
                        }
                    }
                }
            }
        };

        var overlaySecondaryBtn = new Style(typeof(Border))
        {
            Setters =
            {
                new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromArgb("#1A1530") },
                new Setter { Property = Border.StrokeProperty, Value = new SolidColorBrush(Color.FromArgb("#2D2450")) },
                new Setter { Property = Border.StrokeThicknessProperty, Value = 1d },
                new Setter { Property = Border.PaddingProperty, Value = new Thickness(0, 14) },
                new Setter { Property = Border.StrokeShapeProperty, Value = new RoundRectangle { CornerRadius = new CornerRadius(13) } }
            }
        };

        var overlayBtnLabel = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.FontSizeProperty, Value = 14d },
                new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center }
            }
        };

        var glassOverlay = new Style(typeof(Border))
        {
            Setters =
            {
                new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromArgb("#44000000") },
                new Setter { Property = Border.StrokeProperty, Value = new SolidColorBrush(Color.FromArgb("#33FFFFFF")) },
                new Setter { Property = Border.StrokeThicknessProperty, Value = 1d },
                new Setter { Property = Border.PaddingProperty, Value = new Thickness(6) },
                new Setter { Property = Border.StrokeShapeProperty, Value = new RoundRectangle { CornerRadius = new CornerRadius(14) } }
            }
        };

        var uploadBar = new Style(typeof(Border))
        {
            Setters =
            {
                new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromArgb("#DD0E0B1F") },
                new Setter { Property = Border.StrokeThicknessProperty, Value = 0d },
                new Setter { Property = Border.PaddingProperty, Value = new Thickness(16, 10) },
                new Setter { Property = Border.StrokeShapeProperty, Value = new RoundRectangle { CornerRadius = new CornerRadius(0) } }
            }
        };

        Resources = new ResourceDictionary
        {
            { "InverseBoolConverter", inverseBoolConverter },
            { "StringNotNullOrEmptyConverter", new StringNotNullOrEmptyConverter() },
            { "ThemedOverlayPanel", themedOverlayPanel },
            { "OverlayTitle", overlayTitle },
            { "OverlayMessage", overlayMessage },
            { "OverlayPrimaryBtn", overlayPrimaryBtn },
            { "OverlaySecondaryBtn", overlaySecondaryBtn },
            { "OverlayBtnLabel", overlayBtnLabel },
            { "GlassOverlay", glassOverlay },
            { "UploadBar", uploadBar }
        };

        NavigationPage.SetHasNavigationBar(this, false);
        BackgroundColor = Color.FromArgb("#080610");

        var rootGrid = new Grid
        {
            BackgroundColor = Color.FromArgb("#080610")
        };

        // Player

        GlobalPlayer = new MediaElement
        {
            ShouldAutoPlay = false,
            ShouldLoopPlayback = false,
            ShouldShowPlaybackControls = false,
            Volume = 1,
            Aspect = Aspect.AspectFill,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            ZIndex = 0
        };
        rootGrid.Children.Add(GlobalPlayer);

        // Carousel and its empty view

        var emptyTexts = new VerticalStackLayout
        {
            Spacing = 8,
            HorizontalOptions = LayoutOptions.Center,
            Children =
            {
                new Label
                {
                    Text = "NO RESULTS",
                    FontSize = 13,
                    FontAttributes = FontAttributes.Bold,
                    CharacterSpacing = 2,
                    TextColor = Color.FromArgb("#A855F7"),
                    HorizontalOptions = LayoutOptions.Center
                },
                new Label
                {
                    Text = "No videos in range.",
                    FontSize = 22,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromArgb("#F0EAFA"),
                    HorizontalOptions = LayoutOptions.Center
                },
                new Label
                {
                    Text = "Try a larger distance or reset the filter.",
                    FontSize = 14,
                    TextColor = Color.FromArgb("#A89BC2"),
                    HorizontalOptions = LayoutOptions.Center
                }
            }
        };

        var emptyView = new Grid
        {
            BackgroundColor = Color.FromArgb("#080610"),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Children =
            {
                new VerticalStackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 20,
                    Padding = new Thickness(40),
                    Children =
                    {
                        new Border
                        {
                            BackgroundColor = Color.FromArgb("#1A0D30"),
                            Stroke = new SolidColorBrush(Color.FromArgb("#7C3AED")),
                            StrokeThickness = 1.5,
                            Padding = new Thickness(28),
                            HorizontalOptions = LayoutOptions.Center,
                            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(50) },
                            Content = new Image
                            {
                                Source = ImageSource.FromFile("ic_search.png"),
                                WidthRequest = 52,
                                HeightRequest = 52,
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center
                            }
                        },
                        emptyTexts
                    }
                }
            }
        };

        VideoCarousel = new CarouselView
        {
            IsBounceEnabled = false,
            PeekAreaInsets = new Thickness(0),
            BackgroundColor = Colors.Transparent,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            ZIndex = 1,
            ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical)
            {
                SnapPointsType = SnapPointsType.MandatorySingle,
                SnapPointsAlignment = SnapPointsAlignment.Center
            },
            EmptyView = emptyView
        };
        VideoCarousel.SetBinding(ItemsView.ItemsSourceProperty, "DisplayVideolist");
        VideoCarousel.PositionChanged += VideoCarousel_PositionChanged;

        var templateScope = new DataTemplateScope { root = this };
        VideoCarousel.ItemTemplate = new DataTemplate(templateScope.LoadDataTemplate);

        rootGrid.Children.Add(VideoCarousel);

        // Distance filter panel

        var distanceHeader = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)),
            ColumnSpacing = 6
        };
        distanceHeader.Children.Add(new Image
        {
            Source = ImageSource.FromFile("ic_location.png"),
            WidthRequest = 14,
            HeightRequest = 14,
            VerticalOptions = LayoutOptions.Center
        });
        var distanceLabel = new Label
        {
            Text = "Distance",
            FontSize = 13,
            FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#F0EAFA"),
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(distanceLabel, 1);
        distanceHeader.Children.Add(distanceLabel);

        DistancePicker = new Picker
        {
            Title = "Select Distance",
            SelectedIndex = -1,
            BackgroundColor = Colors.Transparent,
            TextColor = Color.FromArgb("#F0EAFA"),
            TitleColor = Color.FromArgb("#5C5178")
        };
        DistancePicker.Items.Add("2 km");
        DistancePicker.Items.Add("5 km");
        DistancePicker.Items.Add("10 km");
        DistancePicker.Items.Add("20 km");
        DistancePicker.Items.Add("50 km");
        DistancePicker.Items.Add("100 km");

        var pickerFrame = new Border
        {
            BackgroundColor = Color.FromArgb("#1A1530"),
            Stroke = new SolidColorBrush(Color.FromArgb("#2D2450")),
            StrokeThickness = 1,
            Padding = new Thickness(4, 0),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
            Content = DistancePicker
        };

        var applyTap = new TapGestureRecognizer();
        applyTap.Tapped += OnApplyFiltersClicked;

        var applyButton = new Border
        {
            StrokeThickness = 0,
            Padding = new Thickness(0),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) },
            Background = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 0),
                GradientStops =
                {
                    new GradientStop(Color.FromArgb("#7C3AED"), 0f),
                    new GradientStop(Color.FromArgb("#EC4899"), 1f)
                }
            },
            Content = new Label
            {
                Text = "Apply",
                TextColor = Colors.White,
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 36,
                VerticalTextAlignment = TextAlignment.Center
            }
        };
        applyButton.GestureRecognizers.Add(applyTap);

        var resetTap = new TapGestureRecognizer();
        resetTap.Tapped += OnResetFilterClicked;

        var resetButton = new Border
        {
            BackgroundColor = Color.FromArgb("#1A1530"),
            Stroke = new SolidColorBrush(Color.FromArgb("#2D2450")),
            StrokeThickness = 1,
            Padding = new Thickness(0),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) },
            Content = new Label
            {
                Text = "Reset",
                TextColor = Color.FromArgb("#A89BC2"),
                FontSize = 12,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 34,
                VerticalTextAlignment = TextAlignment.Center
            }
        };
        resetButton.GestureRecognizers.Add(resetTap);

        var filterPanel = new Border
        {
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.End,
            Margin = new Thickness(0, 48, 12, 0),
            Padding = new Thickness(14, 12),
            BackgroundColor = Color.FromArgb("#110D1E"),
            StrokeThickness = 1,
            ZIndex = 2,
            Stroke = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 1),
                GradientStops =
                {
                    new GradientStop(Color.FromArgb("#A855F7"), 0f),
                    new GradientStop(Color.FromArgb("#EC4899"), 1f)
                }
            },
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(20) },
            Shadow = new Shadow
            {
                Brush = new SolidColorBrush(Colors.Black),
                Offset = new Point(0, 4),
                Radius = 16f,
                Opacity = 0.5f
            },
            Content = new StackLayout
            {
                Spacing = 10,
                WidthRequest = 160,
                Children =
                {
                    distanceHeader,
                    pickerFrame,
                    applyButton,
                    resetButton
                }
            }
        };
        rootGrid.Children.Add(filterPanel);

        // Upload progress bar

        var uploadHeader = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)),
            ColumnSpacing = 8
        };
        Grid.SetRow(uploadHeader, 0);
        uploadHeader.Children.Add(new Label
        {
            Text = "Uploading video…",
            FontSize = 12,
            FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#A855F7"),
            VerticalOptions = LayoutOptions.Center
        });
        var uploadPercent = new Label
        {
            FontSize = 12,
            FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#A89BC2"),
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(uploadPercent, 1);
        uploadPercent.SetBinding(Label.TextProperty, new Binding("UploadProgress", stringFormat: "{0:P0}"));
        uploadHeader.Children.Add(uploadPercent);

        var uploadProgressBar = new ProgressBar
        {
            ProgressColor = Color.FromArgb("#A855F7"),
            HeightRequest = 4,
            BackgroundColor = Color.FromArgb("#2D2450")
        };
        Grid.SetRow(uploadProgressBar, 1);
        uploadProgressBar.SetBinding(ProgressBar.ProgressProperty, "UploadProgress");

        var uploadContent = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)),
            RowSpacing = 6,
            Margin = new Thickness(4, 0)
        };
        uploadContent.Children.Add(uploadHeader);
        uploadContent.Children.Add(uploadProgressBar);

        var uploadBorder = new Border
        {
            Style = uploadBar,
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            InputTransparent = true,
            ZIndex = 3,
            Stroke = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 0),
                GradientStops =
                {
                    new GradientStop(Color.FromArgb("#7C3AED"), 0f),
                    new GradientStop(Color.FromArgb("#EC4899"), 1f)
                }
            },
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(16) },
            Content = uploadContent
        };
        uploadBorder.SetBinding(VisualElement.IsVisibleProperty, "IsUploading");
        rootGrid.Children.Add(uploadBorder);

        // Alert overlay

        var alertTitle = new Label { Style = overlayTitle };
        alertTitle.SetBinding(Label.TextProperty, "AlertTitle");

        var alertMessage = new Label
        {
            Style = overlayMessage,
            Margin = new Thickness(0, 6, 0, 22)
        };
        alertMessage.SetBinding(Label.TextProperty, "AlertMessage");

        var okLabel = new Label
        {
            Style = overlayBtnLabel,
            TextColor = Color.FromArgb("#F0EAFA")
        };
        okLabel.SetBinding(Label.TextProperty, "AlertOkText");

        var okTap = new TapGestureRecognizer();
        okTap.Tapped += OnAlertOkTapped;

        var okButton = new Border
        {
            Style = overlayPrimaryBtn,
            Content = okLabel
        };
        okButton.SetBinding(VisualElement.IsVisibleProperty, "AlertIsSingleButton");
        okButton.GestureRecognizers.Add(okTap);

        var cancelLabel = new Label
        {
            Style = overlayBtnLabel,
            TextColor = Color.FromArgb("#A89BC2")
        };
        cancelLabel.SetBinding(Label.TextProperty, "AlertCancelText");

        var cancelTap = new TapGestureRecognizer();
        cancelTap.Tapped += OnAlertCancelTapped;

        var cancelButton = new Border
        {
            Style = overlaySecondaryBtn,
            Content = cancelLabel
        };
        Grid.SetColumn(cancelButton, 0);
        cancelButton.GestureRecognizers.Add(cancelTap);

        var confirmLabel = new Label
        {
            Style = overlayBtnLabel,
            TextColor = Color.FromArgb("#F0EAFA")
        };
        confirmLabel.SetBinding(Label.TextProperty, "AlertConfirmText");

        var confirmTap = new TapGestureRecognizer();
        confirmTap.Tapped += OnAlertConfirmTapped;

        var confirmButton = new Border
        {
            Style = overlayPrimaryBtn,
            Content = confirmLabel
        };
        Grid.SetColumn(confirmButton, 2);
        confirmButton.GestureRecognizers.Add(confirmTap);

        var twoButtonRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(12)),
                new ColumnDefinition(GridLength.Star))
        };
        twoButtonRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("AlertIsSingleButton", converter: inverseBoolConverter));
        twoButtonRow.Children.Add(cancelButton);
        twoButtonRow.Children.Add(confirmButton);

        var alertPanel = new Border
        {
            Style = themedOverlayPanel,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            WidthRequest = 310,
            Margin = new Thickness(24, 0),
            Stroke = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 1),
                GradientStops =
                {
                    new GradientStop(Color.FromArgb("#A855F7"), 0f),
                    new GradientStop(Color.FromArgb("#EC4899"), 1f)
                }
            },
            Content = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(26, 26, 26, 22),
                Children =
                {
                    alertTitle,
                    alertMessage,
                    okButton,
                    twoButtonRow
                }
            }
        };

        var alertOverlay = new Grid
        {
            BackgroundColor = Color.FromArgb("#AA000000"),
            ZIndex = 50,
            InputTransparent = false
        };
        alertOverlay.SetBinding(VisualElement.IsVisibleProperty, "IsAlertVisible");
        alertOverlay.Children.Add(alertPanel);
        rootGrid.Children.Add(alertOverlay);

        Content = rootGrid;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Resumes the shared player when the page returns to view.
        GlobalPlayer.Play();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        GlobalPlayer.Stop();
    }

    private void VideoCarousel_PositionChanged(
        object? sender,
        PositionChangedEventArgs e)
    {
        // Ignores repeats and out-of-range positions; with 3 items, position 3 or -1 returns
        // early.
        if (e.PreviousPosition == e.CurrentPosition ||
            e.CurrentPosition < 0 ||
            e.CurrentPosition >= VideoCarousel.ItemsSource.Cast<object>().Count())
            return;

        var video =
            VideoCarousel.ItemsSource
            .Cast<VideoItem>()
            .ElementAt(e.CurrentPosition);

        var vm =
            (VideoFilterViewModel)BindingContext;

        // Setting this triggers PlayCurrent through the view model's PropertyChanged handler.
        vm.CurrentVideo = video;
    }

    private async void OnApplyFiltersClicked(object? sender, EventArgs e)
    {
        if (BindingContext is not VideoFilterViewModel vm)
            return;

        // A distance is required unless a distance filter is already in use.
        if (!vm.IsFilterDistanceUsed &&
            DistancePicker.SelectedIndex < 0)
        {
            await vm.ShowAlert(
                "Filter Required",
                "Please choose a distance first.");

            return;
        }

        await vm.ApplyFiltersAsync();

        // Restarts the player once the filtered list is in place.
        GlobalPlayer.Play();
    }

    private async void OnResetFilterClicked(object? sender, EventArgs e)
    {
        if (BindingContext is VideoFilterViewModel vm)
        {
            await vm.ResetFilterAsync();

            // Clears the picker's choice to match the cleared filter.
            DistancePicker.SelectedIndex = -1;

            GlobalPlayer.Play();
        }
    }

    // Alert Overlay Events

    private void OnAlertOkTapped(
    object? sender,
    TappedEventArgs e)
    {
        if (BindingContext is not VideoFilterViewModel vm)
            return;

        // Hides the overlay before the callback runs.
        vm.IsAlertVisible = false;

        vm.OnAlertOk();
    }

    private void OnAlertConfirmTapped(
        object? sender,
        TappedEventArgs e)
    {
        if (BindingContext is not VideoFilterViewModel vm)
            return;

        vm.IsAlertVisible = false;
        // Confirm reuses the OK callback, so both buttons take the same path.
        vm.OnAlertOk();
    }

    private void OnAlertCancelTapped(
        object? sender,
        TappedEventArgs e)
    {
        if (BindingContext is not VideoFilterViewModel vm)
            return;

        vm.IsAlertVisible = false;
        // Cancel takes the separate cancel callback after hiding the overlay.
        vm.OnAlertCancel();
    }
}
