/*
 * Keeps an int in memory as two differently encoded copies and checks them against each other on
 * every read. The constructor encodes one copy by XOR and subtraction and the other by XOR and a
 * 14-bit left rotation. The int conversion inverts both and throws InvalidOperationException if
 * they disagree. Equality and ToString catch that exception, while serialization stores and
 * restores the decoded int under the key "v".
 */
using System;
using System.Runtime.Serialization;

// For storing a variable in memory as an encrypted value.
[Serializable]
public struct SecureValue : ISerializable, IEquatable<SecureValue>
{
    private readonly uint encodedValue1;
    private readonly uint encodedValue2;

    private const uint OffsetFrom = 0x00C62949;
    private const uint XorWith = 0xA22C9A46;
    private const uint XorWith2 = 0x2E9556E9;

    public SecureValue(int unencodedValue)
    {
        this.encodedValue1 = (uint)((int)0x00C62949 - (unencodedValue ^ -1574135226));
        uint val2 = (uint)(unencodedValue ^ 781539049);
        this.encodedValue2 = (val2 << 14) | (val2 >> 18);
    }
    
    public SecureValue(SerializationInfo info, StreamingContext context)
    {
        SecureValue val = (SecureValue)(int)info.GetValue("v", typeof(int));
        this.encodedValue1 = val.encodedValue1;
        this.encodedValue2 = val.encodedValue2;
    }
    
    bool IEquatable<SecureValue>.Equals(SecureValue other)
    {
        try
        {
            return ((int)this == (int)other);
        }
        catch (InvalidOperationException)
        {
            // One or more are corrupt
            return false;
        }
    }
    
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        // The cast is not guarded here, so serializing a corrupt value throws.
        info.AddValue("v", (int)this);
    }
    
    public override string ToString()
    {
        try
        {
            return ((int)this).ToString();
        }
        catch (InvalidOperationException)
        {
            return "<corrupt>";
        }
    }
    
    public static implicit operator SecureValue(int unencodedValue) {
        return new SecureValue(unencodedValue);
    }

    public static implicit operator int(SecureValue value)
    {
        // Subtraction binds tighter than ^, so this computes (offset − encoded) ^ constant,
        // inverting the constructor; the next line rotates right by 14.
        int val1 = 0x00C62949 - (int)value.encodedValue1 ^ -1574135226;
        int val2 = ((int)value.encodedValue2 << 18 | (int)(value.encodedValue2 >> 14)) ^ 781539049;

        if (val1 != val2)
        {
            throw new InvalidOperationException("Memory value is corrupt");
        }

        return val1;
    }
}
