// Stand-in for Rewired's data containers (the Rewired input library is not available here): a list with open storage,
// a dictionary that also reads by insertion index, and a block of unmanaged memory.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Rewired.Utils.Classes.Data
{
    public sealed class AList<T>
    {
        public T[] _items = new T[4];
        public int _count;

        public T this[int index] => index >= 0 && index < _count ? _items[index] : throw new ArgumentOutOfRangeException(nameof(index));

        public void Add(T item)
        {
            if (_count == _items.Length) Array.Resize(ref _items, _items.Length * 2);
            _items[_count++] = item;
        }

        public void Clear()
        {
            Array.Clear(_items, 0, _count);
            _count = 0;
        }
    }

    public sealed class IndexedDictionary<TKey, TValue>
    {
        readonly List<TKey> keys = new List<TKey>();
        readonly List<TValue> values = new List<TValue>();

        public TValue this[int index] => values[index];

        public void Add(TKey key, TValue value)
        {
            if (keys.Contains(key)) throw new ArgumentException("An item with the same key has already been added.");
            keys.Add(key);
            values.Add(value);
        }

        public TValue GetValue(TKey key)
        {
            int index = keys.IndexOf(key);
            if (index < 0) throw new KeyNotFoundException();
            return values[index];
        }
    }

    public sealed class NativeBuffer : IDisposable
    {
        public NativeBuffer(int length)
        {
            Length = Math.Max(length, 0);
            Pointer = Marshal.AllocHGlobal(Math.Max(Length, 1));
        }

        ~NativeBuffer() => Free();

        public IntPtr Pointer { get; private set; }
        public int Length { get; private set; }

        public void Write(uint value, int offset)
        {
            if (offset < 0 || offset + sizeof(uint) > Length) throw new ArgumentOutOfRangeException(nameof(offset));
            Marshal.WriteInt32(Pointer, offset, unchecked((int)value));
        }

        public void Resize(int length, bool keepData)
        {
            length = Math.Max(length, 0);
            IntPtr pointer = Marshal.AllocHGlobal(Math.Max(length, 1));
            if (keepData)
            {
                var bytes = new byte[Math.Min(Length, length)];
                Marshal.Copy(Pointer, bytes, 0, bytes.Length);
                Marshal.Copy(bytes, 0, pointer, bytes.Length);
            }
            Marshal.FreeHGlobal(Pointer);
            Pointer = pointer;
            Length = length;
        }

        public void Dispose()
        {
            Free();
            GC.SuppressFinalize(this);
        }

        void Free()
        {
            if (Pointer == IntPtr.Zero) return;
            Marshal.FreeHGlobal(Pointer);
            Pointer = IntPtr.Zero;
            Length = 0;
        }
    }
}
