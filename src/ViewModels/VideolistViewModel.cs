/*
 * Shows the signed-in user's own videos and lets them delete one. LoadVideosAsync shows the cached
 * list first when it holds any, then replaces it with the server's list. Every Show builds a new
 * collection and stamps each item's PageTitle. DeleteCommand passes the tapped item to
 * DeleteAsync, which asks first, deletes on the server, then updates the cache and the list.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using LORNEZA.Models;
using LORNEZA.Services;
using LORNEZA.ViewModels;

namespace LORNEZA
{
    /// <summary>
    /// My Videos: the signed-in user's own uploads, which they can also delete.
    /// </summary>
    public class VideolistViewModel : VideoFeedViewModel
    {
        public VideolistViewModel(HttpClient? httpClient)
        {
            // Videos is not assigned here when no client is given.
            if (httpClient != null) Videos = new ApiVideosService(httpClient);
            DeleteCommand = new Command<VideolistItem>(async video => await DeleteAsync(video));
        }

        protected override IEnumerable<VideoItem> Items => FilteredVideolist;

        private ObservableCollection<VideolistItem> _filteredVideolist = new();
        public ObservableCollection<VideolistItem> FilteredVideolist { get => _filteredVideolist; private set => Set(ref _filteredVideolist, value); }

        public ICommand DeleteCommand { get; }

        protected override Task ReloadAsync() => LoadVideosAsync();

        /// <summary>The user's videos from the cache at once, then from the server.</summary>
        public async Task LoadVideosAsync()
        {
            var cached = await Cache.GetByUserAsync(LoggedInUserId);
            if (cached.Count > 0)
                Show(NewestFirst(cached));

            // The server's list replaces the shown one even when it is empty, and it is not
            // written back to the cache.
            Show(WithPictures(await Videos.GetUserVideosAsync(LoggedInUserId, LoggedInUserId)));
        }

        private void Show(IEnumerable<VideolistItem> videos)
        {
            FilteredVideolist = new ObservableCollection<VideolistItem>(videos);
            foreach (var video in FilteredVideolist) video.PageTitle = "MY UPLOADS";
        }

        /// <summary>After the person confirms: gone from the server, the cache and the list.</summary>
        private async Task DeleteAsync(VideolistItem? video)
        {
            if (video == null) return;
            if (!await Confirm("Delete Video?", "This video will be removed for everyone.", "Delete")) return;

            if (!await Videos.DeleteVideoAsync(video.Id, LoggedInUserId))
            {
                await ShowAlert("Delete Failed", "The video could not be deleted. Please try again.");
                return;
            }
            // This line runs only after the server confirms the delete, so a failed delete leaves
            // both the cache and the list untouched.
            await Cache.RemoveAsync(video.Id);
            Show(FilteredVideolist.Where(v => v.Id != video.Id).ToList());
        }
    }
}
