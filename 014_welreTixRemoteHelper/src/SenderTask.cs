/*
 * Accumulates transfer counters from any thread under one Lock: the number of images, their total
 * size, and the total size of file chunks. AddNewImage and AddNewFileChunk add to these totals.
 * GetIntervalData reads all three and resets them while still holding the lock, so each recorded
 * size appears in exactly one snapshot. When nothing was recorded since the last read, it returns
 * an empty span.
 */
using System;
using welreTix.RemoteHelper.Vnc;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;
using System.Net.WebSockets;
using System.Reflection.Metadata.Ecma335;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Channels;
using System.Drawing.Imaging;

using System.Net.NetworkInformation;
using System.Net.Sockets;

using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using System.Security.Cryptography;
using System.Text.Unicode;
using System.Threading;

namespace welreTix.RemoteHelper;


    internal class SenderTask
    {
        /// <summary>
        /// Guards all three counters, which are only read or written while it is held.
        /// </summary>
        private Lock _lock;
        private int _imsize;
        private int _sendedChunk;
        private int _imcnt;

        internal SenderTask() {
            _lock = new();
            _imsize = 0;
            _sendedChunk = 0;
            _imcnt = 0;
        }
        internal void AddNewFileChunk(int size)
        {
            _lock.Enter();
            try
            {
                _sendedChunk += size;
            }
            finally { _lock.Exit(); }
        }
        internal    void AddNewImage(int size)
        {
   
        _lock.Enter();
        try
        {
            _imcnt++;
            _imsize += size;
        }
        finally { _lock.Exit(); }
    }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal  Span<byte> GetIntervalData()
        {
        try { 
            _lock.Enter();
            // _imsize cannot be nonzero while _imcnt is zero, because AddNewImage raises both, so
            // these two checks cover every recorded value.
            if ( _imcnt > 0 || _sendedChunk > 0)
            {
                // Bytes 0–3 hold the image count, 4–7 the image bytes and 8–11 the chunk bytes,
                // all little-endian. For example, images of 300 and 500 bytes plus 1000 chunk
                // bytes give 02 00 00 00 | 20 03 00 00 | E8 03 00 00.
                var result = new byte[12];
                BinaryPrimitives.WriteInt32LittleEndian(result, _imcnt);
                BinaryPrimitives.WriteInt32LittleEndian(result.AsSpan().Slice(4,4), _imsize);
                BinaryPrimitives.WriteInt32LittleEndian(result.AsSpan().Slice(8, 4), _sendedChunk);

                // The reset happens before the lock is released, so an add that races with this
                // call counts toward the next interval.
                _sendedChunk = 0;
                _imcnt = 0;
                _imsize = 0;
                _sendedChunk = 0;
                return result.AsSpan();
            }
            else
            {
                return new byte[0].AsSpan();
            }
        }
        finally { _lock.Exit(); }
    }
}
