/*
 * Contract for recording microphone audio to a file path and playing files back, with a permission
 * request and flags for current recording and playback state.
 */
namespace LORNEZA;

public interface IAudioRecorderService
{
    bool IsRecording { get; }
    bool IsPlaying { get; }
    Task<bool> RequestMicrophonePermissionAsync();
    Task StartRecordingAsync(string filePath);
    Task StopRecordingAsync();
    Task PlayRecordingAsync(string filePath);
    Task StopPlaybackAsync();
}
