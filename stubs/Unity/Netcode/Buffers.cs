// Stand-in for Unity Netcode's FastBufferWriter/FastBufferReader and Unity.Collections.Allocator, only what the plug-in calls.
using System;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace Unity.Collections
{
    public enum Allocator { Temp = 2 }
}

namespace Unity.Netcode
{
    internal static class SizeOf<T> where T : unmanaged
    {
        // The value's in-memory size (bool is 1 byte, as the library writes it).
        public static readonly int Value = MemoryMarshal.AsBytes(new T[1].AsSpan()).Length;
    }

    /// <summary>Growing byte buffer with the library's limits: writes past the maximum size (maxSize, else size) throw OverflowException.</summary>
    public partial class FastBufferWriter : IDisposable
    {
        private byte[] _buffer;
        public int Position { get; set; }
        public int Length { get; private set; }
        private readonly int _maxCapacity;

        public FastBufferWriter(int size, Allocator allocator, int maxSize = -1)
        {
            _buffer = new byte[Math.Max(0, size)];
            _maxCapacity = maxSize < size ? size : maxSize;
        }

        private Span<byte> Take(int bytes)
        {
            int needed = Position + bytes;
            if (needed > _maxCapacity) throw new OverflowException("Writing past the end of the buffer");
            if (needed > _buffer.Length) Array.Resize(ref _buffer, Math.Min(_maxCapacity, Math.Max(needed, _buffer.Length * 2)));
            var span = new Span<byte>(_buffer, Position, bytes);
            Position += bytes;
            Length = Math.Max(Length, Position);
            return span;
        }

        public void WriteValueSafe<T>(in T value) where T : unmanaged
        {
            T copy = value;
            MemoryMarshal.Write(Take(SizeOf<T>.Value), ref copy);
        }

        public void WriteBytesSafe(byte[] value, int size = -1, int offset = 0)
        {
            if (size < 0) size = value.Length - offset;
            new ReadOnlySpan<byte>(value, offset, size).CopyTo(Take(size));
        }

        public byte[] ToArray() => new ReadOnlySpan<byte>(_buffer, 0, Length).ToArray();
        public void Dispose() { }
    }

    /// <summary>Reads what a FastBufferWriter wrote; reads past the end throw OverflowException.</summary>
    public partial class FastBufferReader : IDisposable
    {
        private readonly byte[] _buffer;
        public int Position { get; set; }
        public int Length { get; }

        public FastBufferReader(byte[] buffer, Allocator copyAllocator, int length = -1, int offset = 0)
        {
            Length = length < 0 ? buffer.Length - offset : length;
            _buffer = new ReadOnlySpan<byte>(buffer, offset, Length).ToArray();
        }

        private ReadOnlySpan<byte> Take(int bytes)
        {
            if (bytes < 0 || Position + bytes > Length) throw new OverflowException("Reading past the end of the buffer");
            var span = new ReadOnlySpan<byte>(_buffer, Position, bytes);
            Position += bytes;
            return span;
        }

        public void ReadValueSafe<T>(out T value) where T : unmanaged => value = MemoryMarshal.Read<T>(Take(SizeOf<T>.Value));

        public void ReadBytesSafe(ref byte[] value, int size, int offset = 0)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            if (offset + size > value.Length) throw new ArgumentException("Target array too small");
            Take(size).CopyTo(new Span<byte>(value, offset, size));
        }

        /// <summary>
        /// This is also a no-op, whereas the library's reader releases its own native copy of the
        /// data here.
        /// </summary>
        public void Dispose() { }
    }
}
