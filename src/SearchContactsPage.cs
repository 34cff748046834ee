/*
 * A code-built page that searches for nearby users: the user picks a distance and an online-only
 * filter, the page queries PhpService, normalises the results and shows them in a list. The
 * constructor sets the binding context, builds the UI, refills the distance picker for the saved
 * unit, assigns the row template and starts an automatic search. That search first creates the hub
 * connection the rows use, then runs the query, then attaches a reconnect handler. An in-page
 * alert overlay is driven by bindable properties, and ShowAlertAsync returns a task that the
 * overlay's buttons complete.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;
using Microsoft.AspNetCore.SignalR.Client;

namespace LORNEZA
{
    public partial class SearchContactsPage : ContentPage, INotifyPropertyChanged
    {
        private Picker DistancePicker;
        private Switch LoggedInOnlySwitch;
        private CollectionView UsersCollectionView;

        private bool _isSearching;
        /// <summary>
        /// Bound to the searching panel and spinner, and through InverseBoolConverter to the
        /// results header, so the header hides while a search runs.
        /// </summary>
        public bool IsSearching { get => _isSearching; set { _isSearching = value; OnPropertyChanged(nameof(IsSearching)); } }

        private ObservableCollection<NearbyUser> _userList = new();
        /// <summary>
        /// Replacing the collection raises a change, which rebinds both ItemsSource and the
        /// "UserList.Count" path of the count label.
        /// </summary>
        public ObservableCollection<NearbyUser> UserList { get => _userList; set { _userList = value; OnPropertyChanged(nameof(UserList)); } }

        /// <summary>
        /// These alert properties raise no change notification themselves, so every writer calls
        /// OnPropertyChanged after setting them.
        /// </summary>
        public bool IsAlertVisible { get; set; } = false;
        public bool AlertIsSingleButton { get; set; } = false;
        public string AlertTitle { get; set; } = "";
        public string AlertMessage { get; set; } = "";
        public string AlertOkText { get; set; } = "OK";
        public string AlertCancelText { get; set; } = "CANCEL";
        /// <summary>
        /// Holds the result of the latest alert only; each ShowAlertAsync call replaces it, and the
        /// buttons complete whichever source is current.
        /// </summary>
        private TaskCompletionSource<bool>? _alertTcs;

        private void HandleAlert(string t, string m, string ok = "OK", string c = "CANCEL")
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                AlertTitle = t; AlertMessage = m; AlertOkText = ok; AlertCancelText = c;
                // An empty cancel text selects the single-button layout: HandleAlert(..., "OK",
                // "") shows only the OK button and hides the two-button row.
                AlertIsSingleButton = c == "";
                IsAlertVisible = true;
                OnPropertyChanged(nameof(IsAlertVisible)); OnPropertyChanged(nameof(AlertIsSingleButton));
                OnPropertyChanged(nameof(AlertTitle)); OnPropertyChanged(nameof(AlertMessage));
                OnPropertyChanged(nameof(AlertOkText)); OnPropertyChanged(nameof(AlertCancelText));
            });
        }
        private Task<bool> ShowAlertAsync(string t, string m, string ok = "OK", string c = "CANCEL")
        {
            // The source is created before the overlay is posted to the main thread, so it exists
            // before any button can be tapped.
            _alertTcs = new TaskCompletionSource<bool>();
            HandleAlert(t, m, ok, c);
            return _alertTcs.Task;
        }
        /// <summary>
        /// OK and Cancel hide the overlay and complete the task with true or false; TrySetResult
        /// leaves an already completed task alone.
        /// </summary>
        private void OnAlertOkTapped(object? s, TappedEventArgs e) { IsAlertVisible = false; OnPropertyChanged(nameof(IsAlertVisible)); _alertTcs?.TrySetResult(true); }
        private void OnAlertCancelTapped(object? s, TappedEventArgs e) { IsAlertVisible = false; OnPropertyChanged(nameof(IsAlertVisible)); _alertTcs?.TrySetResult(false); }
        /// <summary>
        /// The confirm button of every two-button alert runs this sequence. It deletes the local
        /// user found by the session token when the id is positive, sends a leave message if
        /// LiveService resolves, and starts the kick without awaiting it. It then completes the
        /// alert with true, hides the overlay, and on the main thread clears the tool selection,
        /// sends the tool list, pops the modal page and notifies the startup page.
        /// </summary>
        private void OnAlertConfirmTapped(object? s, TappedEventArgs e) { var token = SecureStorage.GetAsync("session_token").Result; var appUserId = UserRepository.GetAppUserId(token); if (appUserId > 0) UserRepository.DeleteUserByAppId(appUserId); var opponent = MatchPresenceManager.GetOpponentTransientId(); var myTransientIdForKick = MainPageViewModel.SharedState.MyProfile?.ProfileId ?? ""; var liveService = Application.Current?.Handler?.MauiContext?.Services.GetService<LiveService>(); if (liveService != null) _ = liveService.SendLeaveMessageAsync(); _ = PhpService.KickAsync(myTransientIdForKick, opponent); _alertTcs?.TrySetResult(true); IsAlertVisible = false; OnPropertyChanged(nameof(IsAlertVisible)); MainThread.BeginInvokeOnMainThread(() => { ToolSelectionManager.MyPlatformToolText = null; ToolSelectionManager.IsToolSelectedFlag = false; ToolSelectionManager.ClearTools(); LORNEZA.SharedServicesManager.SendToolListToPhp(); _ = Navigation.PopModalAsync(); startupPage.Instance?.OnProfileCreated(); }); }

        public SearchContactsPage()
        {
            // Set first so the path bindings created in InitializeComponent resolve against this
            // page's own properties.
            this.BindingContext = this;
            
            InitializeComponent();
            
            // Replaces the kilometre list that InitializeComponent added with the list for the
            // saved distance unit.
            RefreshDistancePicker();
            
            if (UsersCollectionView != null) 
                UsersCollectionView.ItemTemplate = new DataTemplate(() => CreateUserTemplate());
            
            // Copied once here; the search itself reads the switch directly each time.
            ShowOnlyLoggedIn = LoggedInOnlySwitch?.IsToggled ?? false;

            // InitializeSignalR runs synchronously at the start of this call, so _hubConnection
            // exists before the first search fills the list and rows are built.
            _ = InitializeAndAutoSearchAsync();
        }

        /// <summary>
        /// The attribute tells the compiler that the three control fields are assigned here, which
        /// lets the constructor use them without null warnings.
        /// </summary>
        [MemberNotNull(nameof(DistancePicker), nameof(LoggedInOnlySwitch), nameof(UsersCollectionView))]
        private void InitializeComponent()
        {
            var textLight = Color.FromArgb("#F0EAFA");
            var textMuted = Color.FromArgb("#A89BC2");
            var textDim = Color.FromArgb("#5C5178");
            var violet = Color.FromArgb("#7C3AED");
            var purple = Color.FromArgb("#A855F7");
            var pink = Color.FromArgb("#EC4899");
            var pageBg = Color.FromArgb("#080610");
            var chipBg = Color.FromArgb("#1A1530");
            var chipStroke = Color.FromArgb("#2D2450");
            var cardBg = Color.FromArgb("#0E0B1F");
            var cardStroke = Color.FromArgb("#3B2D6E");

            var boolToColor = new LORNEZA.Converters.BoolToColorConverter();
            var inverseBool = new LORNEZA.Converters.InverseBoolConverter();
            var stringNotNullOrEmpty = new LORNEZA.Converters.StringNotNullOrEmptyConverter();

            var overlayPanelStyle = new Style(typeof(Border))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromArgb("#110D1E") },
                    new Setter { Property = Border.StrokeThicknessProperty, Value = 1.5 },
                    new Setter { Property = Border.PaddingProperty, Value = new Thickness(0) },
                    new Setter { Property = Border.StrokeShapeProperty, Value = new RoundRectangle { CornerRadius = 22 } },
                    new Setter { Property = VisualElement.ShadowProperty, Value = new Shadow { Brush = new SolidColorBrush(Colors.Black), Offset = new Point(0, 8), Radius = 32, Opacity = 0.75f } }
                }
            };
            var overlayTitleStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = 18d },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Label.TextColorProperty, Value = textLight },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 4) }
                }
            };
            var overlayMessageStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = 13d },
                    new Setter { Property = Label.TextColorProperty, Value = textMuted },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center }
                }
            };
            var overlayPrimaryBtnStyle = new Style(typeof(Border))
            {
                Setters =
                {
                    new Setter { Property = Border.StrokeThicknessProperty, Value = 0d },
                    new Setter { Property = Border.PaddingProperty, Value = new Thickness(0, 14) },
                    new Setter { Property = Border.StrokeShapeProperty, Value = new RoundRectangle { CornerRadius = 13 } },
                    new Setter
                    {
                        Property = VisualElement.BackgroundProperty,
                        Value = new LinearGradientBrush
                        {
                            StartPoint = new Point(0, 0),
                            EndPoint = new Point(1, 1),
                            GradientStops = { new GradientStop(violet, 0f), new GradientStop(purple, 1f) }
                        }
                    }
                }
            };
            var overlaySecondaryBtnStyle = new Style(typeof(Border))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = chipBg },
                    new Setter { Property = Border.StrokeProperty, Value = new SolidColorBrush(chipStroke) },
                    new Setter { Property = Border.StrokeThicknessProperty, Value = 1d },
                    new Setter { Property = Border.PaddingProperty, Value = new Thickness(0, 14) },
                    new Setter { Property = Border.StrokeShapeProperty, Value = new RoundRectangle { CornerRadius = 13 } }
                }
            };
            var overlayBtnLabelStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = 14d },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center }
                }
            };

            Resources = new ResourceDictionary
            {
                { "BoolToColorConverter", boolToColor },
                { "InverseBoolConverter", inverseBool },
                { "StringNotNullOrEmptyConverter", stringNotNullOrEmpty },
                { "ThemedOverlayPanel", overlayPanelStyle },
                { "OverlayTitle", overlayTitleStyle },
                { "OverlayMessage", overlayMessageStyle },
                { "OverlayPrimaryBtn", overlayPrimaryBtnStyle },
                { "OverlaySecondaryBtn", overlaySecondaryBtnStyle },
                { "OverlayBtnLabel", overlayBtnLabelStyle }
            };

            BackgroundColor = pageBg;
            NavigationPage.SetHasNavigationBar(this, false);

            var root = new Grid();

            var pageGrid = new Grid
            {
                RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) },
                BackgroundColor = pageBg
            };

            var header = new StackLayout
            {
                Padding = new Thickness(20, 52, 20, 18),
                Spacing = 6,
                Background = new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(1, 1),
                    GradientStops = { new GradientStop(Color.FromArgb("#14082A"), 0f), new GradientStop(pageBg, 1f) }
                }
            };
            Grid.SetRow(header, 0);

            var titleRow = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) },
                ColumnSpacing = 12,
                Margin = new Thickness(0, 0, 0, 6)
            };
            var backButton = new Border
            {
                BackgroundColor = chipBg,
                Stroke = new SolidColorBrush(chipStroke),
                StrokeThickness = 1,
                Padding = new Thickness(8),
                WidthRequest = 36,
                HeightRequest = 36,
                VerticalOptions = LayoutOptions.Center,
                StrokeShape = new RoundRectangle { CornerRadius = 10 },
                Content = new Image { Source = ImageSource.FromFile("ic_back.png"), WidthRequest = 18, HeightRequest = 18, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center }
            };
            var backTap = new TapGestureRecognizer();
            backTap.Tapped += OnBackClicked;
            backButton.GestureRecognizers.Add(backTap);
            titleRow.Children.Add(backButton);
            var findLabel = new Label { Text = "FIND PEOPLE", FontSize = 11, FontAttributes = FontAttributes.Bold, CharacterSpacing = 2, TextColor = purple, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(findLabel, 1);
            titleRow.Children.Add(findLabel);
            header.Children.Add(titleRow);
            header.Children.Add(new Label { Text = "Search Nearby", FontSize = 28, FontAttributes = FontAttributes.Bold, TextColor = textLight, CharacterSpacing = 0.5 });
            header.Children.Add(new Label { Text = "Discover the crew around you tonight.", FontSize = 12, TextColor = textMuted });
            header.Children.Add(new BoxView
            {
                HeightRequest = 2,
                WidthRequest = 64,
                HorizontalOptions = LayoutOptions.Start,
                CornerRadius = 1,
                Margin = new Thickness(0, 4, 0, 0),
                Background = new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(1, 0),
                    GradientStops = { new GradientStop(purple, 0f), new GradientStop(pink, 1f) }
                }
            });
            pageGrid.Children.Add(header);

            var divider = new BoxView
            {
                HeightRequest = 1,
                Background = new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(1, 0),
                    GradientStops = { new GradientStop(purple, 0f), new GradientStop(pink, 0.5f), new GradientStop(Color.FromArgb("#38BDF8"), 1f) }
                }
            };
            Grid.SetRow(divider, 1);
            pageGrid.Children.Add(divider);

            var scroll = new ScrollView();
            Grid.SetRow(scroll, 2);
            var body = new VerticalStackLayout { Padding = new Thickness(18, 18, 18, 40), Spacing = 14 };

            var filters = new VerticalStackLayout { Spacing = 14 };
            filters.Children.Add(new Label { Text = "FILTERS", FontSize = 10, FontAttributes = FontAttributes.Bold, CharacterSpacing = 2, TextColor = pink });

            var distanceRow = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) },
                ColumnSpacing = 12
            };
            distanceRow.Children.Add(new Border
            {
                BackgroundColor = Color.FromArgb("#1E1040"),
                Stroke = new SolidColorBrush(Color.FromArgb("#5B21B6")),
                StrokeThickness = 1,
                Padding = new Thickness(10),
                WidthRequest = 44,
                HeightRequest = 44,
                VerticalOptions = LayoutOptions.Center,
                StrokeShape = new RoundRectangle { CornerRadius = 14 },
                Content = new Image { Source = ImageSource.FromFile("ic_map_pin.png"), WidthRequest = 20, HeightRequest = 20, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center }
            });
            var distanceStack = new VerticalStackLayout { Spacing = 6, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(distanceStack, 1);
            distanceStack.Children.Add(new Label { Text = "Distance", FontSize = 13, FontAttributes = FontAttributes.Bold, TextColor = textLight });
            DistancePicker = new Picker
            {
                Title = "Select Distance",
                SelectedIndex = 0,
                BackgroundColor = Colors.Transparent,
                TextColor = textLight,
                TitleColor = textDim
            };
            foreach (var distance in new[] { "2 km", "5 km", "10 km", "20 km", "50 km", "100 km" })
                DistancePicker.Items.Add(distance);
            distanceStack.Children.Add(new Border
            {
                BackgroundColor = chipBg,
                Stroke = new SolidColorBrush(chipStroke),
                StrokeThickness = 1,
                Padding = new Thickness(4, 0),
                StrokeShape = new RoundRectangle { CornerRadius = 12 },
                Content = DistancePicker
            });
            distanceRow.Children.Add(distanceStack);
            filters.Children.Add(distanceRow);

            var onlineRow = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
                ColumnSpacing = 12
            };
            onlineRow.Children.Add(new Border
            {
                BackgroundColor = Color.FromArgb("#0A1F1A"),
                Stroke = new SolidColorBrush(Color.FromArgb("#06B6D4")),
                StrokeThickness = 1,
                Padding = new Thickness(10),
                WidthRequest = 44,
                HeightRequest = 44,
                VerticalOptions = LayoutOptions.Center,
                StrokeShape = new RoundRectangle { CornerRadius = 14 },
                Content = new Image { Source = ImageSource.FromFile("ic_online.png"), WidthRequest = 16, HeightRequest = 16, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center }
            });
            var onlineText = new VerticalStackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(onlineText, 1);
            onlineText.Children.Add(new Label { Text = "Online only", FontSize = 14, FontAttributes = FontAttributes.Bold, TextColor = textLight });
            onlineText.Children.Add(new Label { Text = "Hide users who aren't currently active", FontSize = 11, TextColor = textMuted });
            onlineRow.Children.Add(onlineText);
            LoggedInOnlySwitch = new Switch { IsToggled = false, OnColor = purple, ThumbColor = textLight, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(LoggedInOnlySwitch, 2);
            onlineRow.Children.Add(LoggedInOnlySwitch);
            filters.Children.Add(onlineRow);

            var searchButton = new Border
            {
                StrokeThickness = 1.5,
                Padding = new Thickness(0),
                Stroke = new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(1, 1),
                    GradientStops = { new GradientStop(purple, 0f), new GradientStop(pink, 1f) }
                },
                StrokeShape = new RoundRectangle { CornerRadius = 14 },
                Background = new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(1, 0),
                    GradientStops = { new GradientStop(violet, 0f), new GradientStop(pink, 1f) }
                }
            };
            var searchContent = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Auto) },
                ColumnSpacing = 10,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(20, 14)
            };
            var searchTap = new TapGestureRecognizer();
            searchTap.Tapped += OnSearchContactsClicked;
            searchContent.GestureRecognizers.Add(searchTap);
            searchContent.Children.Add(new Image { Source = ImageSource.FromFile("ic_search.png"), WidthRequest = 18, HeightRequest = 18, VerticalOptions = LayoutOptions.Center });
            var searchLabel = new Label { Text = "Search Nearby", TextColor = Colors.White, FontSize = 15, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(searchLabel, 1);
            searchContent.Children.Add(searchLabel);
            searchButton.Content = searchContent;
            filters.Children.Add(searchButton);

            body.Children.Add(new Border
            {
                BackgroundColor = cardBg,
                Stroke = new SolidColorBrush(cardStroke),
                StrokeThickness = 1,
                Padding = new Thickness(16),
                StrokeShape = new RoundRectangle { CornerRadius = 20 },
                Content = filters
            });

            var searchingPanel = new Border
            {
                BackgroundColor = cardBg,
                Stroke = new SolidColorBrush(cardStroke),
                StrokeThickness = 1,
                Padding = new Thickness(20),
                StrokeShape = new RoundRectangle { CornerRadius = 16 }
            };
            searchingPanel.SetBinding(VisualElement.IsVisibleProperty, nameof(IsSearching));
            var searchingRow = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Spacing = 14 };
            var spinner = new ActivityIndicator { Color = purple, WidthRequest = 22, HeightRequest = 22, VerticalOptions = LayoutOptions.Center };
            spinner.SetBinding(ActivityIndicator.IsRunningProperty, nameof(IsSearching));
            searchingRow.Children.Add(spinner);
            searchingRow.Children.Add(new Label { Text = "Searching nearby...", FontSize = 13, TextColor = textMuted, VerticalOptions = LayoutOptions.Center });
            searchingPanel.Content = searchingRow;
            body.Children.Add(searchingPanel);
            body.Children.Add(SearchProgressBar);

            var resultsHeader = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
                Margin = new Thickness(4, 8, 4, 0)
            };
            resultsHeader.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(IsSearching), converter: inverseBool));
            resultsHeader.Children.Add(new Label { Text = "RESULTS", FontSize = 10, FontAttributes = FontAttributes.Bold, CharacterSpacing = 2, TextColor = purple, VerticalOptions = LayoutOptions.Center });
            var countLabel = new Label { FontSize = 11, TextColor = textDim, VerticalOptions = LayoutOptions.Center };
            countLabel.SetBinding(Label.TextProperty, new Binding("UserList.Count", stringFormat: "{0} found"));
            Grid.SetColumn(countLabel, 1);
            resultsHeader.Children.Add(countLabel);
            body.Children.Add(resultsHeader);

            UsersCollectionView = new CollectionView { SelectionMode = SelectionMode.None };
            UsersCollectionView.SetBinding(ItemsView.ItemsSourceProperty, nameof(UserList));
            var emptyView = new VerticalStackLayout { HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(0, 40, 0, 0), Spacing = 14 };
            emptyView.Children.Add(new Border
            {
                BackgroundColor = Color.FromArgb("#1A0D30"),
                Stroke = new SolidColorBrush(violet),
                StrokeThickness = 1.5,
                Padding = new Thickness(22),
                HorizontalOptions = LayoutOptions.Center,
                StrokeShape = new RoundRectangle { CornerRadius = 50 },
                Content = new Image { Source = ImageSource.FromFile("ic_search.png"), WidthRequest = 38, HeightRequest = 38, HorizontalOptions = LayoutOptions.Center }
            });
            emptyView.Children.Add(new Label { Text = "No one found nearby.", FontSize = 16, FontAttributes = FontAttributes.Bold, TextColor = textMuted, HorizontalOptions = LayoutOptions.Center });
            emptyView.Children.Add(new Label
            {
                Text = "Try increasing the distance or turning off the online filter.",
                FontSize = 11,
                TextColor = textDim,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(40, 0)
            });
            UsersCollectionView.EmptyView = emptyView;
            body.Children.Add(UsersCollectionView);

            scroll.Content = body;
            pageGrid.Children.Add(scroll);
            root.Children.Add(pageGrid);

            var alertOverlay = new Grid { BackgroundColor = Color.FromArgb("#AA000000"), InputTransparent = false };
            alertOverlay.SetBinding(VisualElement.IsVisibleProperty, nameof(IsAlertVisible));
            var alertPanel = new Border
            {
                Style = overlayPanelStyle,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 310,
                Margin = new Thickness(24, 0),
                Stroke = new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(1, 1),
                    GradientStops = { new GradientStop(purple, 0f), new GradientStop(pink, 1f) }
                }
            };
            var alertStack = new StackLayout { Spacing = 0, Padding = new Thickness(26, 26, 26, 22) };

            var alertTitleLabel = new Label { Style = overlayTitleStyle };
            alertTitleLabel.SetBinding(Label.TextProperty, nameof(AlertTitle));
            alertStack.Children.Add(alertTitleLabel);

            var alertMessageLabel = new Label { Style = overlayMessageStyle, Margin = new Thickness(0, 6, 0, 22) };
            alertMessageLabel.SetBinding(Label.TextProperty, nameof(AlertMessage));
            alertStack.Children.Add(alertMessageLabel);

            var okButton = new Border { Style = overlayPrimaryBtnStyle };
            okButton.SetBinding(VisualElement.IsVisibleProperty, nameof(AlertIsSingleButton));
            var okTap = new TapGestureRecognizer();
            okTap.Tapped += OnAlertOkTapped;
            okButton.GestureRecognizers.Add(okTap);
            var okLabel = new Label { Style = overlayBtnLabelStyle, TextColor = textLight };
            okLabel.SetBinding(Label.TextProperty, nameof(AlertOkText));
            okButton.Content = okLabel;
            alertStack.Children.Add(okButton);

            var twoButtonRow = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(new GridLength(12)), new ColumnDefinition(GridLength.Star) }
            };
            twoButtonRow.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(AlertIsSingleButton), converter: inverseBool));

            var cancelButton = new Border { Style = overlaySecondaryBtnStyle };
            Grid.SetColumn(cancelButton, 0);
            var cancelTap = new TapGestureRecognizer();
            cancelTap.Tapped += OnAlertCancelTapped;
            cancelButton.GestureRecognizers.Add(cancelTap);
            var cancelLabel = new Label { Style = overlayBtnLabelStyle, TextColor = textMuted };
            cancelLabel.SetBinding(Label.TextProperty, nameof(AlertCancelText));
            cancelButton.Content = cancelLabel;
            twoButtonRow.Children.Add(cancelButton);

            var confirmButton = new Border { Style = overlayPrimaryBtnStyle };
            Grid.SetColumn(confirmButton, 2);
            var confirmTap = new TapGestureRecognizer();
            confirmTap.Tapped += OnAlertConfirmTapped;
            confirmButton.GestureRecognizers.Add(confirmTap);
            var confirmLabel = new Label { Style = overlayBtnLabelStyle, TextColor = textLight };
            confirmLabel.SetBinding(Label.TextProperty, nameof(AlertOkText));
            confirmButton.Content = confirmLabel;
            twoButtonRow.Children.Add(confirmButton);

            alertStack.Children.Add(twoButtonRow);
            alertPanel.Content = alertStack;
            alertOverlay.Children.Add(alertPanel);
            root.Children.Add(alertOverlay);

            Content = root;
        }

        /// <summary>
        /// Remembers the selected text, clears and refills the picker for the current unit, then
        /// reselects the same text if present; for example, "5 miles" under Miles is found again at
        /// index 2.
        /// </summary>
        private void RefreshDistancePicker()
        {
            if (DistancePicker == null) return;
            
            string? savedTarget = null;
            // A picker with no previous items has no selection worth saving, so restoring is
            // skipped.
            bool hadOldItems = (DistancePicker.ItemsSource != null) || (DistancePicker.Items != null && DistancePicker.Items.Count > 0);
            if (hadOldItems)
            {
                try 
                { 
                    int selectedIndex = DistancePicker.SelectedIndex;
                    if (selectedIndex >= 0)
                    {
                        // ItemsSource takes precedence over Items, matching the way the search
                        // reads the selection.
                        var items = (object?)DistancePicker.ItemsSource ?? DistancePicker.Items;
                        if (items is System.Collections.IList list && selectedIndex < list.Count)
                        {
                            savedTarget = list[selectedIndex]?.ToString();
                        }
                    }
                } 
                catch { }
            }
            
            // Both sources are cleared so the new options are the only items.
            DistancePicker.ItemsSource = null;
            DistancePicker.Items.Clear();

            var units = SettingsService.DistanceUnit;
            var distanceOptions = new List<string>();
            
            // Turtle leaves the list empty and, below, selects no default.
            if (units == DistanceUnit.Turtle) {  }
            else if (units == DistanceUnit.Kilometers)
            {
                distanceOptions.AddRange(new[] { "2 km", "5 km", "10 km", "20 km", "50 km", "100 km" });
            }
            else if (units == DistanceUnit.Miles)
            {
                distanceOptions.AddRange(new[] { "1 mile", "3 miles", "5 miles", "10 miles", "20 miles", "50 miles" });
            }
            else if (units == DistanceUnit.Meters)
            {
                distanceOptions.AddRange(new[] { "2000 m", "5000 m", "10000 m", "20000 m", "50000 m", "100000 m" });
            }
            else
            {
                // Feet and any other unit value fall through to this list.
                distanceOptions.AddRange(new[] { "3300 ft", "8000 ft", "16000 ft", "32000 ft", "82000 ft", "164000 ft" });
            }
            
            foreach (var item in distanceOptions)
                DistancePicker.Items.Add(item);
            
            if (savedTarget != null)
            {
                for (int i = 0; i < DistancePicker.Items.Count; i++)
                {
                    if (DistancePicker.Items[i]?.ToString() == savedTarget)
                    {
                        DistancePicker.SelectedIndex = i;
                        break;
                    }
                }
            }
            else
            {
                // Without a saved selection, a middle option is chosen; if setting SelectedItem
                // throws, index 0 is tried instead.
                try
                {
                    if (units == DistanceUnit.Turtle) {  }
                    else if (units == DistanceUnit.Kilometers) DistancePicker.SelectedItem = "10 km";
                    else if (units == DistanceUnit.Miles) DistancePicker.SelectedItem = "5 miles";
                    else if (units == DistanceUnit.Meters) DistancePicker.SelectedItem = "10000 m";
                    else DistancePicker.SelectedItem = "32000 ft";
                }
                catch { try { DistancePicker.SelectedIndex = 0; } catch { } }
            }
        }

        /// <summary>
        /// The order matters: the hub is created first, then the search runs, and the reconnect
        /// handler is attached afterwards.
        /// </summary>
        private async Task InitializeAndAutoSearchAsync()
        {
            InitializeSignalR();
            await OnSearchClickedLogic();
            MonitorConnection();
        }

        private async void OnSearchContactsClicked(object? sender, TappedEventArgs? e)
        {
            await OnSearchClickedLogic();
        }

        /// <summary>
        /// Runs entirely synchronously on the calling thread and returns a completed task, so
        /// callers awaiting it do not yield.
        /// </summary>
        private Task OnSearchClickedLogic()
        {
            SearchProgressBar.IsVisible = true;

            string? targetName = null;
            var currentUnit = SettingsService.DistanceUnit;
            string? distanceText = null;
            
            if (DistancePicker.SelectedIndex >= 0)
            {
                if (DistancePicker.ItemsSource != null && DistancePicker.ItemsSource is System.Collections.IList list)
                    distanceText = list[DistancePicker.SelectedIndex]?.ToString();
                else
                    distanceText = DistancePicker.Items[DistancePicker.SelectedIndex]?.ToString();
            }

            // Without a selection, a single-button alert is shown and no search runs.
            if (string.IsNullOrEmpty(distanceText))
            {
                SearchProgressBar.IsVisible = false;
                HandleAlert("Select Distance", "Please select a distance first before searching nearby.", "OK", "");
                return Task.CompletedTask;
            }
            
            // "km" and "mile" are tested before "m" because both contain an "m"; "2000 m" maps to
            // meters and "32000 ft" to feet.
            if (distanceText.Contains("km"))
            {
                targetName = "km";
                SettingsService.DistanceUnit = DistanceUnit.Kilometers;
            }
            else if (distanceText.Contains("mile"))
            {
                targetName = "miles";
                SettingsService.DistanceUnit = DistanceUnit.Miles;
            }
            else if (distanceText.Contains("m"))
            {
                targetName = "meters";
                SettingsService.DistanceUnit = DistanceUnit.Meters;
            }
            else if (distanceText.Contains("ft"))
            {
                targetName = "feet";
                SettingsService.DistanceUnit = DistanceUnit.Feet;
            }
            
            // Refilling the picker keeps its list in step with the unit that was just derived, and
            // the selected text is restored there.
            if (currentUnit != SettingsService.DistanceUnit)
            {
                RefreshDistancePicker();
            }

            var currentIp = MatchPresenceManager.GetUserIp();
            var usersList = new ObservableCollection<NearbyUser>();
            
            bool onlyLoggedIn = LoggedInOnlySwitch?.IsToggled ?? false;
            
            List<NearbyUser> results = onlyLoggedIn 
                ? PhpService.SearchUsersIPv4(distanceText, currentIp, MatchPresenceManager.GetMyIsLooking())
                : PhpService.SearchIPv4(distanceText, currentIp);
            
            // The three fields are normalised together, and the returned lists are indexed in
            // parallel with results below.
            var dataToNormalise = results.Select(r => new { r.Distance, r.Hours, r.Status }).ToList();
            var (normDistance, normHours, normStatus) = TimeNormaliser.Normalise(dataToNormalise, usePercent: false);

            for (int i = 0; i < results.Count; i++)
            {
                results[i].Distance = normDistance[i];
                results[i].Hours = normHours[i];
                results[i].Status = normStatus[i];
                results[i].FormattedDistance = DistanceHelper.Format(normDistance[i], targetName);
            }
                
            // The setter raises a change for the bindings, and the collection view's source is
            // also set directly.
            UserList = new ObservableCollection<NearbyUser>(results);
            if (UsersCollectionView != null)
                UsersCollectionView.ItemsSource = UserList;
            
            SearchProgressBar.IsVisible = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Each row built from the template receives the page's shared hub connection.
        /// </summary>
        private Frame CreateUserTemplate() => UserTemplateView.BuildFrame(_hubConnection);

        private HubConnection _hubConnection = null!;
        /// <summary>
        /// Field initializers run before the constructor body, so this bar exists when
        /// InitializeComponent adds it to the layout.
        /// </summary>
        private readonly ProgressBar SearchProgressBar = new() { Progress = 1, ProgressColor = Color.FromArgb("#A855F7"), IsVisible = false };

        public bool ShowOnlyLoggedIn { get; set; }

        public Users? LoggedInUser { get; }

        /// <summary>
        /// Opened for the signed-in user; the search itself finds the user by the address the
        /// search server sees.
        /// </summary>
        public SearchContactsPage(Users loggedInUser) : this()
        {
            // The chained constructor has already completed the first search by this point, so
            // that search does not see this user.
            LoggedInUser = loggedInUser;
        }

        /// <summary>Connects to the chat hub, which the result rows use to send invites.</summary>
        private void InitializeSignalR()
        {
            _hubConnection = new HubConnectionBuilder().WithUrl(ApiConstants.ChatHubUrl).Build();
            // Starting is not awaited, so the first search can run before the hub has connected.
            _ = StartHubAsync();
        }

        private async Task StartHubAsync()
        {
            try { await _hubConnection.StartAsync(); }
            catch (Exception) { /* offline: the rows' invites fail until the hub is back */ }
        }

        /// <summary>Starts the hub again whenever its connection closes.</summary>
        private void MonitorConnection()
        {
            // After a close, the handler waits two seconds and starts the hub again; a failed
            // start is swallowed by StartHubAsync.
            _hubConnection.Closed += async _ =>
            {
                await Task.Delay(TimeSpan.FromSeconds(2));
                await StartHubAsync();
            };
        }

        private async void OnBackClicked(object? sender, TappedEventArgs e)
        {
            // Back pops the navigation stack, whereas the alert's confirm path pops a modal page.
            await Navigation.PopAsync();
        }
    }
}
