/*
 * Collects incoming byte chunks for one command of a known length and raises NewDataToInsert with
 * the full payload once it is complete.
 */
using System.Buffers;

namespace welreTix.RemoteHelper.Classes
{
    public class CommandClass
    {
        private int _position;
        private int _maxSize = 65528;
        private IMemoryOwner<byte> _owner;
        private int _length;
        internal event Func<ReadOnlyMemory<byte>, Task> NewDataToInsert;

        internal CommandClass(int length)
        {
            _length = length;
            _owner = MemoryPool<byte>.Shared.Rent(length);
        }

        internal bool Insert(ReadOnlySequence<byte> data)
        {
            // Lengths under 65528 count as one whole chunk, so the data is forwarded right away
            // and true is returned without buffering.
            if(_length < _maxSize)
            {
                this.NewDataToInsert?.Invoke(data.ToArray());
                return true;
            }
            

            // Chunks are appended at _position; for a length of 100000, chunks of 65528 and 34472
            // reach 100000 and fire the event.
            data.CopyTo(_owner.Memory.Span.Slice(_position));
            _position += (int)data.Length;
            if (_position >= _length)
            {
                // The rented block may be longer than requested, so only the first _length bytes
                // are copied out.
                this.NewDataToInsert?.Invoke(_owner.Memory.Slice(0, _length).ToArray());
                return true;
            }
            return false;
        }
    }
}
