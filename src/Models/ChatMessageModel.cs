/*
 * Bindable view model for one chat message, raising PropertyChanged so a MAUI view can update
 * bubbles in place. Most setters notify only when the value actually changes. Several also
 * announce computed properties that read the same backing field, such as the tick glyph from
 * Status or the Is* flags from MessageMediaType. Voice-note playback state and a generated
 * waveform live alongside the message data. The resolved image, video and thumbnail sources are
 * plain settable properties that start out empty.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;
using CommunityToolkit.Maui.Views;

namespace LORNEZA.Models
{
    public class ChatMessageModel : INotifyPropertyChanged
    {
        // Private backing fields
        private string _content;
        private string _mediaFilePath;
        private string _fileName;
        private int _chatId;
        private int _fromUserId;
        private int _toUserId;

        // Properties
        public int ChatMessageId { get; set; }

        public int ChatId
        {
            get => _chatId;
            set
            {
                // The equality guard keeps a repeated assignment of the same id from raising
                // PropertyChanged and re-rendering bindings.
                if (_chatId != value)
                {
                    _chatId = value;
                    OnPropertyChanged();
                }
            }
        }

        public int FromUserId
        {
            get => _fromUserId;
            set
            {
                if (_fromUserId != value)
                {
                    _fromUserId = value;
                    OnPropertyChanged();
                }
            }
        }

        public int ToUserId
        {
            get => _toUserId;
            set
            {
                if (_toUserId != value)
                {
                    _toUserId = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Content
        {
            get => _content;
            set
            {
                if (_content != value)
                {
                    _content = value;
                    OnPropertyChanged();
                    // HasContent is derived from Content, so bindings to it must be told to
                    // re-read whenever the text changes.
                    OnPropertyChanged(nameof(HasContent));
                }
            }
        }

        /// <summary>
        /// Defaults to the UTC time at which the object is constructed.
        /// </summary>
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
        public string DateSeparatorText { get; set; } = string.Empty;

        // Delivery status: "Sending" | "Sent" | "Delivered" | "Seen"
        private string _status = "Sending";
        /// <summary>
        /// Setting Status also notifies StatusTick and StatusTickColor, which are computed from the
        /// same field and have no setters of their own.
        /// </summary>
        public string Status
        {
            get => _status;
            set
            {
                if (_status != value)
                {
                    _status = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(StatusTick));
                    OnPropertyChanged(nameof(StatusTickColor));
                }
            }
        }

        /// <summary>
        /// Unrecognised status strings fall back to a single tick, the same as "Sent". "Delivered"
        /// and "Seen" share the double tick and differ only by StatusTickColor.
        /// </summary>
        public string StatusTick => _status switch
        {
            "Sending"   => "○",
            "Sent"      => "✓",
            "Delivered" => "✓✓",
            "Seen"      => "✓✓",
            _           => "✓"
        };

        /// <summary>
        /// Only "Seen" gets the highlight colour; every other status, including "Sending", uses the
        /// muted one.
        /// </summary>
        public string StatusTickColor => _status == "Seen" ? "#38BDF8" : "#5C5178";

        public string ClientMessageId { get; set; }

        public string MessageStatus { get; set; }

        // Reply support
        public string ReplyToMessage { get; set; }
        public int?   ReplyToMessageId { get; set; }

        // Soft-delete (Delete for me)
        public DateTime? HiddenForUser1After { get; set; }
        public DateTime? HiddenForUser2After { get; set; }

        public bool ShowDateSeparator { get; set; }

        // ✅ Media type backing field
        private MediaType _messageMediaType;
        public MediaType MessageMediaType
        {
            get => _messageMediaType;
            set
            {
                // All seven derived media flags read _messageMediaType, so each is announced here
                // when the type changes.
                if (_messageMediaType != value)
                {
                    _messageMediaType = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(IsVoiceNote));
                    OnPropertyChanged(nameof(IsImage));
                    OnPropertyChanged(nameof(IsVideo));
                    OnPropertyChanged(nameof(IsAudio));
                    OnPropertyChanged(nameof(IsFile));
                    OnPropertyChanged(nameof(IsSticker));
                    OnPropertyChanged(nameof(HasMedia));
                }
            }
        }

        // ✅ Type checkers
        public bool IsVoiceNote => _messageMediaType == MediaType.VoiceNote;
        public bool IsImage => _messageMediaType == MediaType.Image;
        public bool IsVideo => _messageMediaType == MediaType.Video;
        public bool IsAudio => _messageMediaType == MediaType.Audio;
        public bool IsFile => _messageMediaType == MediaType.File;
        public bool IsSticker => _messageMediaType == MediaType.Sticker;
        /// <summary>
        /// Any type other than Text counts as media, including stickers and voice notes.
        /// </summary>
        public bool HasMedia => _messageMediaType != MediaType.Text;

        // ✅ Media file path
        public string MediaFilePath
        {
            get => _mediaFilePath;
            set
            {
                if (_mediaFilePath != value)
                {
                    _mediaFilePath = value;
                    OnPropertyChanged();
                }
            }
        }

        // ✅ File name
        public string FileName
        {
            get => _fileName;
            set
            {
                if (_fileName != value)
                {
                    _fileName = value;
                    OnPropertyChanged();
                }
            }
        }

        // Direction flag
        private bool _isOutgoing;
        public bool IsOutgoing
        {
            get => _isOutgoing;
            set
            {
                if (_isOutgoing != value)
                {
                    _isOutgoing = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Display name for group messages — the sender's first name.
        /// </summary>
        private string _senderName;
        public string SenderName
        {
            get => _senderName;
            set { if (_senderName != value) { _senderName = value; OnPropertyChanged(); } }
        }

        // Voice note support
        private int _voiceDurationSeconds;
        public int VoiceDurationSeconds
        {
            get => _voiceDurationSeconds;
            set
            {
                // Both formatted times depend on the duration, so both are re-announced.
                // CurrentTimeFormatted also multiplies the duration by the playback progress.
                if (_voiceDurationSeconds != value)
                {
                    _voiceDurationSeconds = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(VoiceDurationFormatted));
                    OnPropertyChanged(nameof(CurrentTimeFormatted));
                }
            }
        }

        public string VoiceDurationFormatted => FormatSeconds(_voiceDurationSeconds);

        private bool _isPlaying;
        public bool IsPlaying
        {
            get => _isPlaying;
            set
            {
                if (_isPlaying != value)
                {
                    _isPlaying = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _playPauseText = "play";
        public string PlayPauseText
        {
            get => _playPauseText;
            set
            {
                if (_playPauseText != value)
                {
                    _playPauseText = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _isLoadingAudio;
        public bool IsLoadingAudio
        {
            get => _isLoadingAudio;
            set
            {
                if (_isLoadingAudio != value)
                {
                    _isLoadingAudio = value;
                    OnPropertyChanged();
                }
            }
        }

        private double _playbackProgress;
        public double PlaybackProgress
        {
            get => _playbackProgress;
            set
            {
                // Progress is kept between 0 and 1, so 1.3 is stored as 1.0. There is no equality
                // guard, so every assignment raises notifications, including repeats of the same
                // value.
                _playbackProgress = Math.Clamp(value, 0.0, 1.0);
                OnPropertyChanged();
                OnPropertyChanged(nameof(CurrentTimeFormatted));
            }
        }

        /// <summary>
        /// Elapsed time is progress times duration, truncated to whole seconds: 0.5 of a 75-second
        /// note gives 37, shown as "0:37".
        /// </summary>
        public string CurrentTimeFormatted =>
            FormatSeconds((int)(_playbackProgress * _voiceDurationSeconds));

        // 28 deterministic bars per message — no timer allocation at render time
        public int[] WaveformBars { get; private set; } = Array.Empty<int>();

        /// <summary>
        /// Generates the bars only once per instance. Later calls return at once because the array
        /// is no longer empty.
        /// </summary>
        public void InitWaveform()
        {
            if (WaveformBars.Length != 0) return;
            // Seeding with the message id gives the same waveform each time that message is built.
            // A message with id 0 is seeded from the tick count instead, so its bars can differ
            // between instances.
            var rng = new Random(ChatMessageId == 0 ? Environment.TickCount : ChatMessageId);
            var bars = new int[28];
            int cur = 16;
            // A bounded random walk: starting at 16, each bar moves by -5 to +5 (Next's upper
            // bound is exclusive) and is clamped to 5..30, so neighbouring bars differ by at most
            // 5.
            for (int i = 0; i < 28; i++)
            {
                cur = Math.Clamp(cur + rng.Next(-5, 6), 5, 30);
                bars[i] = cur;
            }
            WaveformBars = bars;
        }

        // Translation of the message content, if available
        private string _translation;
        public string Translation
        {
            get => _translation;
            set
            {
                if (_translation != value)
                {
                    _translation = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool HasContent => !string.IsNullOrWhiteSpace(Content);

        // Resolved sources for display
        private ImageSource     _resolvedMediaSource;
        private MediaSource     _resolvedVideoSource;
        private ImageSource     _thumbnailSource;
        private bool            _isThumbnailLoading;

        public ImageSource ResolvedMediaSource
        {
            get => _resolvedMediaSource;
            // These source setters notify on every assignment with no equality check, so
            // reassigning the same source still refreshes bindings.
            set { _resolvedMediaSource = value; OnPropertyChanged(); }
        }

        public MediaSource ResolvedVideoSource
        {
            get => _resolvedVideoSource;
            set { _resolvedVideoSource = value; OnPropertyChanged(); }
        }

        /// <summary>Poster image for video bubbles.</summary>
        public ImageSource ThumbnailSource
        {
            get => _thumbnailSource;
            set { _thumbnailSource = value; OnPropertyChanged(); }
        }

        public bool IsThumbnailLoading
        {
            get => _isThumbnailLoading;
            set { _isThumbnailLoading = value; OnPropertyChanged(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed, which is what
        /// the argument-less OnPropertyChanged() calls in the setters rely on.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Minutes and zero-padded seconds: 125 gives "2:05", and 0 gives "0:00".
        /// </summary>
        private static string FormatSeconds(int s) => $"{s / 60}:{s % 60:D2}";

        public override string ToString()
        {
            // A null Content is printed as the word null rather than as an empty gap.
            return $"ChatMessageModel: Id={ChatMessageId}, ChatId={ChatId}, " +
                   $"From={FromUserId}, To={ToUserId}, " +
                   $"MediaType={_messageMediaType}, Content={Content ?? "null"}";
        }
    }
}
