using System.Collections.ObjectModel;
using LORNEZA.Models;
using LORNEZA.Services;

namespace LORNEZA.ViewModels
{
    /// <summary>
    /// The video feed: every video, or those within the picked distance of the phone.
    /// </summary>
    public class VideoFilterViewModel : VideoFeedViewModel
    {
        private List<VideoItem> _all = new();

        protected override IEnumerable<VideoItem> Items => _all.Concat(DisplayVideolist);

        private ObservableCollection<VideoItem> _displayVideolist = new();
        public ObservableCollection<VideoItem> DisplayVideolist { get => _displayVideolist; private set => Set(ref _displayVideolist, value); }

        /// <summary>True while the feed is cut to a distance.</summary>
        private bool _isFilterDistanceUsed;
        public bool IsFilterDistanceUsed { get => _isFilterDistanceUsed; private set => Set(ref _isFilterDistanceUsed, value); }

        /// <summary>The distance picked on the page, such as "10 km".</summary>
        public string? SelectedDistance { get; set; }

        /// <summary>The feed again, still cut to the distance when a filter is in use.</summary>
        protected override async Task ReloadAsync()
        {
            await LoadAsync();
            if (IsFilterDistanceUsed) await ApplyFiltersAsync();
        }

        /// <summary>The cached feed at once, then the server's, which also replaces the cache.</summary>
        public async Task LoadAsync()
        {
            var cached = await Cache.GetAllAsync();
            if (cached.Count > 0)
                Show(_all = NewestFirst(cached).Cast<VideoItem>().ToList());

            var fresh = await Videos.GetVideosAsync(LoggedInUserId);
            if (fresh.Count == 0 && cached.Count > 0) return;
            await Cache.ReplaceCacheAsync(fresh);
            Show(_all = WithPictures(fresh).Cast<VideoItem>().ToList());
        }

        /// <summary>Only the videos within the picked distance of the phone, nearest first.</summary>
        public async Task ApplyFiltersAsync()
        {
            var parts = SelectedDistance?.Split(' ');
            if (parts == null || !double.TryParse(parts[0], System.Globalization.CultureInfo.InvariantCulture, out var km)) return;

            var here = await Geolocation.Default.GetLastKnownLocationAsync()
                ?? await Geolocation.Default.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium));
            if (here == null)
            {
                await ShowAlert("Location Unavailable", "Turn on location to see videos near you.");
                return;
            }

            Show(_all.Where(v => v.IsLocationAvailable)
                .Select(v => (Video: v, Km: Location.CalculateDistance(here, v.LocationCoordinate, DistanceUnits.Kilometers)))
                .Where(x => x.Km <= km)
                .OrderBy(x => x.Km)
                .Select(x => x.Video), $"WITHIN {SelectedDistance!.ToUpperInvariant()}");
            IsFilterDistanceUsed = true;
        }

        /// <summary>Every video again.</summary>
        public Task ResetFilterAsync()
        {
            Show(_all);
            IsFilterDistanceUsed = false;
            return Task.CompletedTask;
        }

        private void Show(IEnumerable<VideoItem> videos, string title = "DISCOVER")
        {
            DisplayVideolist = new ObservableCollection<VideoItem>(videos);
            foreach (var video in DisplayVideolist) video.PageTitle = title;
            CurrentVideo = DisplayVideolist.FirstOrDefault();
        }
    }
}
