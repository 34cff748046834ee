/*
 * Shows one video: the constructor puts its title and coordinates in labels and its file path into
 * the media player, which the button handlers play, pause or stop.
 */
using CommunityToolkit.Maui.Views;
using LORNEZA.Models;

namespace LORNEZA
{
    public partial class VideoPlayerPage : ContentPage
    {
        private VideoModel _video;

        public VideoPlayerPage(VideoModel video)
        {
            // Must run first, because it creates the labels and player used below, which are null
            // before it.
            InitializeComponent();
            _video = video;

            // Set UI Data
            lblVideoTitle.Text = _video.Title;
            lblVideoLocation.Text = $"Location: Lat {_video.Latitude}, Lon {_video.Longitude}";

            // Load Video
            videoPlayer.Source = _video.FilePath;
        }

        private void OnPlayClicked(object sender, EventArgs e) => videoPlayer.Play();
        private void OnPauseClicked(object sender, EventArgs e) => videoPlayer.Pause();
        private void OnStopClicked(object sender, EventArgs e) => videoPlayer.Stop();
    }
}
