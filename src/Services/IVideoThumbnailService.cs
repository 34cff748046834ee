/*
 * Contract for getting a thumbnail path for a video path; the result may be null.
 */
namespace LORNEZA.Services;

public interface IVideoThumbnailService
{
    Task<string?> GetThumbnailAsync(string videoPath);
}
