/*
 * A grid coordinate or a size in cells, compared by value.
 */
using System;

namespace BrataRen.CityMerge
{
    [Serializable]
    public struct CityIntVector2
    {
        public int x;
        public int y;

        public CityIntVector2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Equality is compared component by component; Equals accepts only a boxed CityIntVector2,
        /// so any other object, null included, is unequal.
        /// </summary>
        public static bool operator ==(CityIntVector2 a, CityIntVector2 b) { return a.x == b.x && a.y == b.y; }
        public static bool operator !=(CityIntVector2 a, CityIntVector2 b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is CityIntVector2 && this == (CityIntVector2)obj; }
        /// <summary>
        /// Equal vectors give equal hashes. Multiplication binds tighter than XOR, so (1, 2) hashes
        /// to 397 ^ 2 = 399.
        /// </summary>
        public override int GetHashCode() { return x * 397 ^ y; }
        public override string ToString() { return string.Format("({0}, {1})", x, y); }
    }
}
