/*
 * Two comment shapes. CommentModelDb carries the stored fields, a reply collection and like state.
 * CommentModel is a lighter display object built from it. The converting constructor copies Text
 * into CommentText and PostedAt into CreatedAt. CommentModel exposes Text and PostedAt as aliases
 * over those same fields, so both naming schemes read and write one value.
 */
using SQLite;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;

namespace LORNEZA.Models
{
    /// <summary>
    /// Display model for UI (used by VideoPage)
    /// </summary>
    public class CommentModel
    {
        public int Id { get; set; }
        public int VideoId { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string CommentText { get; set; }
        public DateTime CreatedAt { get; set; }

        // Aliases for compatibility with VideoPageViewModel
        public string Text { get => CommentText; set => CommentText = value; }
        public DateTime PostedAt { get => CreatedAt; set => CreatedAt = value; }

        // Display text for UI binding
        public string DisplayText => $"{UserName} ({GetTimeAgo()}): {Text}";

        /// <summary>
        /// Picks the largest whole unit that fits the age: 90 minutes gives "1h ago" and 30 hours
        /// gives "1d ago". Anything under a minute, including a time in the future, gives "just
        /// now".
        /// </summary>
        private string GetTimeAgo()
        {
            // ToUniversalTime treats a value of Unspecified kind as local time before converting,
            // so times not marked UTC are assumed to be local.
            var timeSpan = DateTime.UtcNow - PostedAt.ToUniversalTime();
            if (timeSpan.TotalMinutes < 1) return "just now";
            if (timeSpan.TotalMinutes < 60) return $"{(int)timeSpan.TotalMinutes}m ago";
            if (timeSpan.TotalHours < 24) return $"{(int)timeSpan.TotalHours}h ago";
            return $"{(int)timeSpan.TotalDays}d ago";
        }

        public CommentModel() { }

        // Constructor to convert from database model
        public CommentModel(CommentModelDb db)
        {
            Id = db.Id;
            VideoId = db.VideoId;
            UserId = db.UserId;
            UserName = db.UserName;
            CommentText = db.Text;
            CreatedAt = db.PostedAt;
        }
    }

    /// <summary>
    /// Database model for comments
    /// </summary>
    public class CommentModelDb : INotifyPropertyChanged
    {
        public int Id { get; set; }

        public int VideoId { get; set; }

        public int UserId { get; set; }

        public string UserName { get; set; }

        public string ProfileImagePath { get; set; }

        public string Text { get; set; }

        public DateTime PostedAt { get; set; }

        public int LikesCount { get; set; }

        public int? ParentCommentId { get; set; }

        /// <summary>
        /// Starts as an empty collection, so replies can be added without a null check.
        /// </summary>
        public ObservableCollection<CommentModelDb> Replies { get; set; } = new();

        private bool _isLikedByCurrentUser;
        public bool IsLikedByCurrentUser
        {
            get => _isLikedByCurrentUser;
            set
            {
                // Notifies on every assignment, even when the value is unchanged.
                _isLikedByCurrentUser = value;
                OnPropertyChanged(nameof(IsLikedByCurrentUser));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private string _likeIcon = "🤍";

        public string LikeIcon
        {
            get => _likeIcon;
            set { _likeIcon = value; OnPropertyChanged(nameof(LikeIcon)); }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
