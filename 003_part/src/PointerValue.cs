using System;

/// <summary>
/// All three fields share offset 0, so the struct is an overlay whose width follows the process
/// pointer size.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Pack = 1)]
internal struct PointerValue {

    [System.Runtime.InteropServices.FieldOffset(0)]
    private int _int32Value;
    [System.Runtime.InteropServices.FieldOffset(0)]
    private long _int64Value;
    [System.Runtime.InteropServices.FieldOffset(0)]
    private IntPtr _pointer;

    public static readonly int PointerSize;
    private static readonly bool is64;

    static PointerValue() {
        PointerSize = IntPtr.Size;
        is64 = PointerSize == 8;
    }

    /// <summary>
    /// Reads 8 bytes on 64 bit and 4 on 32 bit from startIndex; the array must hold that many bytes
    /// past startIndex or BitConverter throws.
    /// </summary>
    public static PointerValue FromBytes(byte[] bytes, int startIndex) {
        PointerValue result = new PointerValue();
        if(is64) {
            result._int64Value = BitConverter.ToInt64(bytes, startIndex);
            result._pointer = new IntPtr(result._int64Value);
        } else {
            // On 32 bit only the low 4 bytes of the overlay are written, so ToString reads _int32Value
            // rather than _int64Value.
            result._int32Value = BitConverter.ToInt32(bytes, startIndex);
            result._pointer = new IntPtr(result._int32Value);
        }
        return result;
    }

    public static implicit operator PointerValue(IntPtr obj) {
        PointerValue result = new PointerValue();
        result._pointer = obj;
        if(is64) {
            result._int64Value = obj.ToInt64();
        } else {
            // ToInt32 throws on an out-of-range value, which is only possible when is64 is false.
            result._int32Value = obj.ToInt32();
        }
        return result;
    }

    public static implicit operator IntPtr(PointerValue obj) {
        return obj._pointer;
    }

    public override string ToString() {
        // Matches the width used when writing: for example 0x10 prints as 16 whichever field holds
        // it.
        return is64 ? _int64Value.ToString() : _int32Value.ToString();
    }
}
