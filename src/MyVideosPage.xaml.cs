/*
 * Shows a carousel of the user's videos and plays the selected one on one shared player,
 * GlobalPlayer. The constructor takes an HttpClient from the app's merged resource dictionaries,
 * builds the view model and makes it the binding context, then starts InitializeData without
 * awaiting it. Each time the view model reports a new FilteredVideolist, the page copies it into
 * its own collection, binds the carousel once, and plays the carousel's current item. Slider drags
 * and alert taps are passed to the view model.
 */
using CommunityToolkit.Maui.Views;
using System.Net.Http.Json;
using System.Collections.ObjectModel;
using LORNEZA.Models;
using LORNEZA.Converters;
using LORNEZA.ViewModels;

namespace LORNEZA;

public partial class MyVideosPage : ContentPage
{
    /// <summary>
    /// Set from any merged dictionary that holds an HttpClient under "sharedHttpClient", with a
    /// later dictionary overwriting an earlier one. If no dictionary has one it stays null, and
    /// null is what the view model receives.
    /// </summary>
    private readonly HttpClient _sharedHttpClient;
    public ObservableCollection<VideolistItem> RecentVideos { get; set; } = new ObservableCollection<VideolistItem>();
    /// <summary>
    /// Set true after each Play call, and false when the first playback setup in InitializeData
    /// throws.
    /// </summary>
    private bool _isPlaying = true;
	/// <summary>
	/// The page's own copy of the view model's filtered list, and the carousel's ItemsSource once
	/// bound. It is cleared and refilled rather than replaced, so the bound instance never changes.
	/// </summary>
	public ObservableCollection<VideolistItem> FilteredVideolist { get; set; } = new ObservableCollection<VideolistItem>();
    /// <summary>
    /// Null when the carousel has no current item or that item is not a VideolistItem.
    /// </summary>
    public VideolistItem? CurrentlyDisplayedVideo => VideoCarousel.CurrentItem as VideolistItem;
	public MyVideosPage()
    {
        InitializeComponent();
        // This template is replaced after a delay in InitializeData.
        VideoCarousel.ItemTemplate = new DataTemplate(new MyVideosTemplateScope { root = this }.LoadDataTemplate);
        FilteredVideolist.Clear();
        // The null check lets the loop run even when there are no merged dictionaries.
        foreach (var item in App.Current.Resources.MergedDictionaries ?? new List<ResourceDictionary>())
        {
            item.TryGetValue("sharedHttpClient", out var value);
            if (value is HttpClient httpClient)
            {
                _sharedHttpClient = httpClient;
            }

        }
        // The view model must be the BindingContext before InitializeData runs, because
        // InitializeData does nothing when the BindingContext is not a VideolistViewModel.
        var vm = new VideolistViewModel(_sharedHttpClient);
        vm.AttachTo(this, GlobalPlayer);
        BindingContext = vm;
        vm.PropertyChanged += async (s, e) => 
        {
            // This try covers only the property-name check and queuing the work. The dispatched
            // lambda is covered only by its own inner try, which begins after Clear and Add.
            try
            {
                if (e.PropertyName == nameof(VideolistViewModel.FilteredVideolist))
                {
                    // Clear and repopulate OnUI to avoid background collection crashes
                    MainThread.BeginInvokeOnMainThread(async () => 
                    {
                        // With an empty or null list the collection is only emptied: the carousel
                        // is not bound and nothing is played.
                        FilteredVideolist.Clear();
                        if (vm.FilteredVideolist != null && vm.FilteredVideolist.Any())
                        {
                            foreach (var item in vm.FilteredVideolist)
                            {
                                FilteredVideolist.Add(item);
                            }
                            // Waits 100 ms after the Add calls before binding and reading the
                            // carousel's current item.
                            await Task.Delay(100);
                            try 
                            {
                                // ItemsSource is assigned only the first time. Later refills reach
                                // the carousel through the ObservableCollection's change
                                // notifications.
                                if (VideoCarousel != null && VideoCarousel.ItemsSource == null)
                                {
                                    VideoCarousel.ItemsSource = FilteredVideolist;
                                }
                                OnVideoLoaded();
                            }
                            catch (Exception bindEx)
                            {
                                System.Diagnostics.Debug.WriteLine($"Carousel binding error: {bindEx.Message}");
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error in PropertyChanged handler: {ex.Message}");
            }
            finally
            {
                await Task.Yield();
            }
        };

        // Initial state setup
        MainThread.BeginInvokeOnMainThread(() => 
        {
            // If the carousel already has a current item, loads it into the player paused at the
            // start.
            if (CurrentlyDisplayedVideo != null)
            {
                GlobalPlayer.Source = CurrentlyDisplayedVideo.VideoPath;
                GlobalPlayer.Pause();
                GlobalPlayer.SeekTo(TimeSpan.Zero);
            }
        });
        // Not awaited; InitializeData catches and logs its own exceptions.
        _ = InitializeData();
    }
    private async Task InitializeData()
    {
        try
        {
            if (BindingContext is VideolistViewModel vm)
            {
                await vm.LoadVideosAsync();
                // Copies the loaded list directly, as well as through the PropertyChanged handler,
                // clearing first each time.
                FilteredVideolist.Clear();
                if (vm != null && vm.FilteredVideolist != null && vm.FilteredVideolist.Any())
                {
                    foreach (var item in vm.FilteredVideolist)
                    {
                        FilteredVideolist.Add(item);
                    }
                }

                try
                {
                    await Task.Delay(300);
                    // Each item is a dark grid holding a MediaElement with no autoplay and no
                    // controls, with a play icon overlaid near the bottom in the same cell. The
                    // item's MediaElement gets no Source here, so video plays only through
                    // GlobalPlayer.
                    VideoCarousel.ItemTemplate = new DataTemplate(() => 
                    {
                        var grid = new Grid 
                        { 
                            HorizontalOptions = LayoutOptions.FillAndExpand, 
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            BackgroundColor = Color.FromArgb("#080610") 
                        };
                        grid.Add(new MediaElement 
                        { 
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Aspect = Aspect.AspectFill,
                            ShouldAutoPlay = false,
                            ShouldShowPlaybackControls = false
                        }, 0, 0);
                        grid.Add(new Image 
                        { 
                            Source = "ic_play.png", 
                            WidthRequest = 134, 
                            HeightRequest = 27, 
                            Margin = new Thickness(0, 0, 0, 60),
                            Opacity = 0.8,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.End
                        }, 0, 0);
                        return grid;
                    });
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"Error configuring carousel: {ex.Message}");
                }

                // Initial state setup
                MainThread.BeginInvokeOnMainThread(async () => 
                {
                    try
                    {
                        if (CurrentlyDisplayedVideo != null)
                        {
                            GlobalPlayer.Source = CurrentlyDisplayedVideo.VideoPath;
                        }
                        // Starts playback from zero: seek, pause, then play. Any exception on the
                        // way leaves _isPlaying false.
                        await GlobalPlayer.SeekTo(TimeSpan.Zero);
                        GlobalPlayer.Pause();

                        GlobalPlayer.Play();
                        _isPlaying = true;
                    }
                    catch
                    {
                        _isPlaying = false;
                    }
                });
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error in InitializeData: {ex.Message}");
        }
    }

    /// <summary>Plays the carousel's current video on the page's player.</summary>
    private void OnVideoLoaded()
    {
        // Does nothing unless the view model is bound and the carousel has a current item.
        if (BindingContext is not VideolistViewModel vm || CurrentlyDisplayedVideo is not { } video) return;
        // Keeps the view model's current video the same as the one playing.
        vm.CurrentVideo = video;
        GlobalPlayer.Source = video.VideoPath;
        GlobalPlayer.Play();
        _isPlaying = true;
    }

    /// <summary>
    /// Each carousel swipe loads the new current item into the shared player and plays it.
    /// </summary>
    private void VideoCarousel_PositionChanged(object sender, PositionChangedEventArgs e) => OnVideoLoaded();

    private void SeekSlider_DragStarted(object? sender, EventArgs e)
    {
        // Sets IsSeeking at drag start; the seek itself waits for DragCompleted.
        if (BindingContext is VideolistViewModel vm) vm.ActiveVideoModel.IsSeeking = true;
    }

    private async void SeekSlider_DragCompleted(object? sender, EventArgs e)
    {
        if (BindingContext is VideolistViewModel vm) await vm.ActiveVideoModel.SeekAsync();
    }

    private async void OnBackClicked(object? sender, TappedEventArgs e)
    {
        // Leaves the page by popping it from the navigation stack.
        await Navigation.PopAsync();
    }

    // Alert overlay: the view model's alert is answered here.

    private void OnAlertOkTapped(object? sender, TappedEventArgs e) => AnswerAlert(true);

    /// <summary>
    /// OK and Confirm both answer the alert with true; only Cancel answers false.
    /// </summary>
    private void OnAlertConfirmTapped(object? sender, TappedEventArgs e) => AnswerAlert(true);

    private void OnAlertCancelTapped(object? sender, TappedEventArgs e) => AnswerAlert(false);

    private void AnswerAlert(bool ok)
    {
        // Hides the overlay before running the view model's OK or Cancel handler.
        if (BindingContext is not VideolistViewModel vm) return;
        vm.IsAlertVisible = false;
        if (ok) vm.OnAlertOk();
        else vm.OnAlertCancel();
    }

    private sealed partial class MyVideosTemplateScope
    {
        /// <summary>
        /// Set in the constructor's object initializer so the template scope can reach the page.
        /// </summary>
        internal MyVideosPage root = null!;
    }
}
