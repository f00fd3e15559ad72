/*
 * Wraps another stream so it is exposed as write-only and non-seekable, while counting the bytes
 * written so that Position reports a running total even when the inner stream cannot. Writes,
 * flushing, timeouts and disposal are passed through to the inner stream, which this wrapper
 * disposes along with itself.
 */
namespace valdaRia.Delivery.Application.Wrapper;
using System.IO;
using System.Threading;
using System.Threading.Tasks;


public class WriteOnlyStreamWrapper : Stream
{
    private readonly Stream _stream;
    /// <summary>
    /// Counts the bytes passed to the write methods; it starts at zero whatever the inner stream's
    /// own position is.
    /// </summary>
    private long _position;

    public WriteOnlyStreamWrapper(Stream stream)
    {
        _stream = stream;
    }

    public override bool CanRead => false;
    public override bool CanSeek => false;
    public override bool CanWrite => true;

    public override long Position
    {
        get { return _position; }
        set { throw new NotSupportedException(); }
    }

    /// <summary>
    /// The span-based Write overload inherited from Stream forwards to this method, so those writes
    /// are counted too.
    /// </summary>
    public override void Write(byte[] buffer, int offset, int count)
    {
        _position += count;
        _stream.Write(buffer, offset, count);
    }
    
    public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback? callback, object? state)
    {
        // The count is added when the write starts, before it completes.
        _position += count;
        return _stream.BeginWrite(buffer, offset, count, callback, state);
    }

    public override void EndWrite(IAsyncResult asyncResult) => _stream.EndWrite(asyncResult);

    public override void WriteByte(byte value)
    {
        _position++;
        _stream.WriteByte(value);
    }

    public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
        _position += count;
        return _stream.WriteAsync(buffer, offset, count, cancellationToken);
    }

    public override bool CanTimeout => _stream.CanTimeout;

    public override int ReadTimeout
    {
        get => _stream.ReadTimeout;
        set => _stream.ReadTimeout = value;
    }

    public override int WriteTimeout
    {
        get => _stream.WriteTimeout;
        set => _stream.WriteTimeout = value;
    }

    public override void Flush() => _stream.Flush();
    public override Task FlushAsync(CancellationToken cancellationToken) => _stream.FlushAsync(cancellationToken);
    public override void Close() => _stream.Close();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _stream.Dispose();
        }
        base.Dispose(disposing);
    }
    /// <summary>
    /// Length, Seek, SetLength and Read all throw NotSupportedException, which matches CanRead and
    /// CanSeek being false.
    /// </summary>
    public override long Length => throw new NotSupportedException();
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
    public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
}
