/*
 * Contract for recording a video with a maximum length in seconds and returning the captured file.
 */
using Microsoft.Maui.Storage;

namespace LORNEZA;

public interface IVideoCaptureService
{
    Task<FileResult> RecordVideoAsync(int maxSeconds, int quality = 1);
}
