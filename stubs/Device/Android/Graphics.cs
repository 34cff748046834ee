// Stand-in for Android.Graphics.Bitmap: an image of a size, with no pixels; compressing it writes a
// small JPEG placeholder that names its size.
namespace Android.Graphics;

public class Bitmap(int width, int height) : IDisposable
{
    public enum CompressFormat { Jpeg, Png }

    public int Width { get; } = width;
    public int Height { get; } = height;
    public bool IsRecycled { get; private set; }

    public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new(dstWidth, dstHeight);

    public bool Compress(CompressFormat format, int quality, Stream stream)
    {
        if (IsRecycled) throw new InvalidOperationException("Bitmap was recycled.");
        var comment = System.Text.Encoding.ASCII.GetBytes($"{Width}x{Height}");
        stream.Write([0xFF, 0xD8, 0xFF, 0xFE, 0, (byte)(comment.Length + 2)]);
        stream.Write(comment);
        stream.Write([0xFF, 0xD9]);
        return true;
    }

    public void Recycle() => IsRecycled = true;

    public void Dispose() => Recycle();
}
