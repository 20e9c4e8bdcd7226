// Stand-in for Unity.Collections: a fixed-capacity string, as Unity's throws when a value is over its bytes.
using System;
using System.Text;

namespace Unity.Collections
{
    public struct FixedString4096Bytes
    {
        const int Capacity = 4093;
        readonly string value;

        public FixedString4096Bytes(string source)
        {
            if (Encoding.UTF8.GetByteCount(source) > Capacity)
                throw new ArgumentException($"The string is over the {Capacity} bytes of FixedString4096Bytes.");
            value = source;
        }

        public static implicit operator FixedString4096Bytes(string source) => new FixedString4096Bytes(source);

        public override string ToString() => value ?? string.Empty;
    }
}
