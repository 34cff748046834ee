/*
 * Records microphone audio to an AAC file in an MPEG-4 container and plays a file back, with a
 * flag for each activity. A recording first gets microphone permission, then builds, prepares and
 * starts a recorder; stopping stops and releases it. Playback returns a task that finishes only
 * when the player completes or fails, or when a stop call ends it. All three paths go through one
 * cleanup that releases the player and clears the shared completion source and flag.
 */
using Android.Media;
using Microsoft.Maui.ApplicationModel;
using System;
using System.IO;
using System.Threading.Tasks;

namespace LORNEZA.Platforms.Android;

public class AndroidAudioRecorderService : IAudioRecorderService
{
    MediaRecorder _recorder;
    MediaPlayer _player;
    TaskCompletionSource<bool> _playbackTcs;

    public bool IsRecording { get; private set; }
    public bool IsPlaying { get; private set; }

    /// <summary>
    /// Any failure during the check or the request is turned into false, so callers only need to
    /// test the result.
    /// </summary>
    public async Task<bool> RequestMicrophonePermissionAsync()
    {
        try
        {
            var status = await Permissions.CheckStatusAsync<Permissions.Microphone>();
            if (status != PermissionStatus.Granted)
                status = await Permissions.RequestAsync<Permissions.Microphone>();

            return status == PermissionStatus.Granted;
        }
        catch (Exception)
        {
            // defensive: don't throw; return false so caller can handle
            return false;
        }
    }

    public async Task StartRecordingAsync(string filePath)
    {
        try
        {
            // A second start while recording is ignored, so the live recorder is never replaced
            // and left unreleased.
            if (IsRecording) return;

            var allowed = await RequestMicrophonePermissionAsync();
            if (!allowed)
                throw new InvalidOperationException("Microphone permission not granted");

            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException(nameof(filePath));

            // ensure directory exists
            var dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);

            // The recorder must be configured in this order before Prepare and Start: source, then
            // output format, then encoder settings, then output file.
            _recorder = new MediaRecorder();
            _recorder.SetAudioSource(AudioSource.Mic);
            _recorder.SetOutputFormat(OutputFormat.Mpeg4);
            _recorder.SetAudioEncoder(AudioEncoder.Aac);
            _recorder.SetAudioSamplingRate(48000);        // HQ
            _recorder.SetAudioChannels(2);                // stereo
            _recorder.SetAudioEncodingBitRate(320000);    // HQ bitrate
            _recorder.SetOutputFile(filePath);

            _recorder.Prepare();
            _recorder.Start();
            IsRecording = true;
        }
        catch (Exception)
        {
            // On any failure, including denied permission or an empty path, the flag is reset and
            // a half-built recorder is released before the exception goes on to the caller.
            IsRecording = false;
            _recorder?.Release();
            _recorder = null;
            throw;
        }
    }


    public Task StopRecordingAsync()
    {
        try
        {
            // Stopping when not recording completes at once, so repeated stop calls do nothing.
            if (!IsRecording) return Task.CompletedTask;

            // stop + release MediaRecorder
            _recorder?.Stop();
            _recorder?.Release();
            _recorder = null;
            IsRecording = false;
        }
        catch (Exception)
        {
            // defensive: ensure IsRecording flag reset and rethrow
            IsRecording = false;
            _recorder?.Release();
            _recorder = null;
            throw;
        }
        return Task.CompletedTask;
    }

    public async Task PlayRecordingAsync(string filePath)
    {
        try
        {
            if (IsPlaying) return;
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath)) throw new ArgumentException("File not found: " + filePath, nameof(filePath));

            // RunContinuationsAsynchronously keeps the awaiting caller from resuming inline inside
            // the player callback that completes the source.
            _playbackTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            _player = new MediaPlayer();
            _player.SetDataSource(filePath);
            _player.Prepare();

            _player.Completion += OnPlaybackComplete;
            _player.Error += OnPlaybackError;

            _player.Start();
            IsPlaying = true;

            // wait for completion (or error)
            await _playbackTcs.Task;
        }
        catch (Exception)
        {
            // ensure cleanup on exception
            CleanupPlayer();
            throw;
        }
    }

    private void OnPlaybackComplete(object sender, EventArgs e)
    {
        _playbackTcs?.TrySetResult(true);
        CleanupPlayer();
    }

    private void OnPlaybackError(object sender, MediaPlayer.ErrorEventArgs e)
    {
        // The fault makes the awaited playback throw, and its catch then calls CleanupPlayer
        // again.
        _playbackTcs?.TrySetException(new Exception($"MediaPlayer error: {e.What}"));
        CleanupPlayer();
    }

    public Task StopPlaybackAsync()
    {
        try
        {
            if (!IsPlaying) return Task.CompletedTask;

            _player?.Stop();
            // The source is completed with false, not cancelled, so a manual stop lets the waiting
            // playback call return normally.
            _playbackTcs?.TrySetResult(false);
            CleanupPlayer();
        }
        catch (Exception)
        {
            CleanupPlayer();
            throw;
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Can run more than once per playback. Once the player has been released and set to null,
    /// later calls only clear the source and the flag.
    /// </summary>
    private void CleanupPlayer()
    {
        if (_player != null)
        {
            _player.Completion -= OnPlaybackComplete;
            _player.Error -= OnPlaybackError;

            _player.Release();
            _player = null;
        }
        _playbackTcs = null;
        IsPlaying = false;
    }
}
