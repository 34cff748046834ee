// Stand-ins for the small Java and Android utility types that LORNEZA's Android code calls.
namespace Java.IO
{
    public class File(string path)
    {
        public string AbsolutePath { get; } = System.IO.Path.GetFullPath(path);
    }
}

namespace Java.Nio
{
    public class ByteBuffer
    {
        private readonly byte[] _data;

        private ByteBuffer(int capacity) => _data = new byte[capacity];

        public static ByteBuffer Allocate(int capacity) => new(capacity);

        /// <summary>Writes the bytes at the index; too many for the buffer throw, as Android's BufferOverflowException.</summary>
        internal void Put(int index, byte[] bytes)
        {
            if (index + bytes.Length > _data.Length) throw new InvalidOperationException("Buffer overflow.");
            bytes.CopyTo(_data, index);
        }

        internal byte[] Get(int index, int length) => _data.AsSpan(index, length).ToArray();
    }
}

namespace Android.Util
{
    public class Size(int width, int height)
    {
        public int Width { get; } = width;
        public int Height { get; } = height;
    }
}

namespace Android.OS
{
    public class Bundle { }

    public class CancellationSignal { }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1 }
}

namespace _Microsoft.Android.Resource.Designer
{
    /// <summary>Base of the app's generated Resource class.</summary>
    public class ResourceConstant { }
}
