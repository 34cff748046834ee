/*
 * Thin wrapper that requires an IVideoProcessingService and forwards each ProcessAsync call to it,
 * returning the output video path and thumbnail path.
 */
using System.Threading.Tasks;

namespace LORNEZA.Helpers
{
    public class VideoProcessingService
    {
        private readonly IVideoProcessingService _platform;

        public VideoProcessingService(IVideoProcessingService platform)
        {
            _platform = platform ?? throw new System.ArgumentNullException(nameof(platform));
        }

        public Task<(string VideoPath, string ThumbPath)> ProcessAsync(
            string inputPath) => _platform.ProcessAsync(inputPath);
    }
}
