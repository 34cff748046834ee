/*
 * Asynchronous contract that turns an input file path into a video path plus a thumbnail path.
 */
namespace LORNEZA.Helpers;

public interface IVideoProcessingService
{
    Task<(string VideoPath, string ThumbPath)> ProcessAsync(string inputPath);
}
