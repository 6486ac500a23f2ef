/*
 * Immutable pair of values that compares by content: two tuples are equal when both item pairs are
 * equal under object.Equals, with nulls on either side handled. The hash combines both item
 * hashes, and Unpack hands both items to a callback in one call.
 */
using System;

namespace Game.Scripts.Utils
{
    [System.Serializable]
    public sealed class GGTuple<T1, T2>
    {
        private readonly T1 _item1;
        private readonly T2 _item2;

        public GGTuple(T1 item1, T2 item2)
        {
            _item1 = item1;
            _item2 = item2;
        }

        public T1 Item1
        {
            get { return _item1; }
        }

        public T2 Item2
        {
            get { return _item2; }
        }

        public override string ToString()
        {
            return string.Format("Tuple({0}, {1})", Item1, Item2);
        }

        public override int GetHashCode()
        {
            // Multiply-and-add combine where a null item contributes 0, so tuples equal under ==
            // hash alike as long as the item types' hashes agree with their Equals.
            int hash = 17;
            hash = hash*23 + ((_item1 == null) ? 0 : _item1.GetHashCode());
            hash = hash*23 + ((_item2 == null) ? 0 : _item2.GetHashCode());

            return hash;
        }

        public override bool Equals(object o)
        {
            if ((o is GGTuple<T1, T2>) == false)
            {
                return false;
            }

            GGTuple<T1, T2> rhs = (GGTuple<T1, T2>) o;
            return (this == rhs);
        }

        public bool Equals(GGTuple<T1, T2> other)
        {
            return (this == other);
        }

        /// <summary>
        /// Two null references are equal and one null is not; otherwise each item pair is checked
        /// with object.Equals.
        /// </summary>
        public static bool operator ==(GGTuple<T1, T2> a, GGTuple<T1, T2> b)
        {
            if (ReferenceEquals(a, null))
            {
                return (ReferenceEquals(b, null));
            }
            if (ReferenceEquals(b, null))
            {
                return false;
            }
            if ((a._item1 == null && b._item1 != null) || (a._item2 == null && b._item2 != null))
            {
                return false;
            }

            return (object.Equals(a._item1, b._item1) && object.Equals(a._item2, b._item2));
        }

        public static bool operator !=(GGTuple<T1, T2> a, GGTuple<T1, T2> b)
        {
            return !(a == b);
        }

        public void Unpack(Action<T1, T2> unpackerDelegate)
        {
            unpackerDelegate(Item1, Item2);
        }
    }
}
