using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Instance.SocketInstance.SocketClient
{
    /// <summary>
    /// Stream over another stream whose writes are queued one after another, so messages written
    /// from several tasks never interleave on the wire. Reads pass straight through.
    /// </summary>
    public class QueuedStream : Stream
    {
        private readonly Stream _inner;
        private readonly SemaphoreSlim _writeQueue = new SemaphoreSlim(1, 1);

        public QueuedStream(Stream inner)
        {
            _inner = inner ?? throw new ArgumentNullException(nameof(inner));
        }

        public override bool CanRead => _inner.CanRead;
        public override bool CanSeek => false;
        public override bool CanWrite => _inner.CanWrite;
        public override long Length => throw new NotSupportedException();
        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count) => _inner.Read(buffer, offset, count);

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
            _inner.ReadAsync(buffer, offset, count, cancellationToken);

        public override void Write(byte[] buffer, int offset, int count)
        {
            _writeQueue.Wait();
            try
            {
                _inner.Write(buffer, offset, count);
                _inner.Flush();
            }
            finally
            {
                _writeQueue.Release();
            }
        }

        public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            await _writeQueue.WaitAsync(cancellationToken);
            try
            {
                await _inner.WriteAsync(buffer, offset, count, cancellationToken);
                await _inner.FlushAsync(cancellationToken);
            }
            finally
            {
                _writeQueue.Release();
            }
        }

        public override void Flush() => _inner.Flush();

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
