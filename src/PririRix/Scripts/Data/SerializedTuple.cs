/*
 * Tuples of three and four items with public mutable fields; the four-item one extends the
 * three-item one, so it can be used wherever the three-item type is expected.
 */
using System;

namespace Data.Utility
{
    [Serializable]
    public class SerializedTuple<T1, T2, T3>
    {
        public T1 Item1;
        public T2 Item2;
        public T3 Item3;

        public SerializedTuple(T1 item1, T2 item2, T3 item3)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
        }
    }

    [Serializable]
    public class SerializedTuple<T1, T2, T3, T4> : SerializedTuple<T1, T2, T3>
    {
        public T4 Item4;

        public SerializedTuple(T1 item1, T2 item2, T3 item3, T4 item4) : base(item1, item2, item3) => Item4 = item4;
    }
}
