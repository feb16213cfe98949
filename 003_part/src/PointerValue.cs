using System;

/// <summary>
/// All three fields share offset 0, so the struct is an overlay whose width follows the process
/// pointer size.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Pack = 1)]
internal struct PointerValue {

    [System.Runtime.InteropServices.FieldOffset(0)]
    private int _num1;
    [System.Runtime.InteropServices.FieldOffset(0)]
    private long _num2;
    [System.Runtime.InteropServices.FieldOffset(0)]
    private IntPtr _num3;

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
            result._num2 = BitConverter.ToInt64(bytes, startIndex);
            result._num3 = new IntPtr(result._num2);
        } else {
            // On 32 bit only the low 4 bytes of the overlay are written, so ToString reads _num1
            // rather than _num2.
            result._num1 = BitConverter.ToInt32(bytes, startIndex);
            result._num3 = new IntPtr(result._num1);
        }
        return result;
    }

    public static implicit operator PointerValue(IntPtr obj) {
        PointerValue result = new PointerValue();
        result._num3 = obj;
        if(is64) {
            result._num2 = obj.ToInt64();
        } else {
            // ToInt32 throws on an out-of-range value, which is only possible when is64 is false.
            result._num1 = obj.ToInt32();
        }
        return result;
    }

    public static implicit operator IntPtr(PointerValue obj) {
        return obj._num3;
    }

    public override string ToString() {
        // Matches the width used when writing: for example 0x10 prints as 16 whichever field holds
        // it.
        return is64 ? _num2.ToString() : _num1.ToString();
    }
}
