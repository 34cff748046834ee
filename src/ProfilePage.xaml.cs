/*
 * Shows one user's profile and uploaded videos. The constructor fills in the name and picture at
 * once and sets up the tap command. Each appearance fetches the videos again, passing the
 * signed-in id too, and replaces the Videos list.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using LORNEZA.Helpers;
using LORNEZA.Models;
using LORNEZA.Services;

namespace LORNEZA;

/// <summary>
/// A user's public profile: name, picture and the videos they uploaded; a video opens in the
/// player.
/// </summary>
public partial class ProfilePage : ContentPage
{
    private readonly Users _user;

    public ObservableCollection<VideoModel> Videos { get; } = new();

    public ICommand VideoTappedCommand { get; }

    public ProfilePage(Users user)
    {
        InitializeComponent();
        _user = user;
        Title = user.DisplayName;
        NameLabel.Text = user.DisplayName;
        ProfileImage.Source = user.ProfileImagePath;
        // The command is created before BindingContext is set, so bindings find it when they first
        // read it.
        VideoTappedCommand = new Command<VideoModel>(async video => await Navigation.PushAsync(new VideoPlayerPage(video)));
        BindingContext = this;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        var videos = await ServiceHelper.GetService<ApiVideosService>()
            .GetUserVideosAsync(_user.Id, Preferences.Get("LoggedInUsersId", 0));
        Videos.Clear();
        foreach (var video in videos)
            Videos.Add(video);
    }
}
