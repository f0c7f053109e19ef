/*
 * An immutable group of three values; two trios are equal when their three values are equal.
 */
using System.Collections.Generic;

namespace Indispensable.Collections
{
    public sealed class Trio<T1, T2, T3>
    {
        private readonly T1 _value1;
        private readonly T2 _value2;
        private readonly T3 _value3;

        public Trio(T1 value1, T2 value2, T3 value3)
        {
            _value1 = value1;
            _value2 = value2;
            _value3 = value3;
        }

        public T1 Value1 { get { return _value1; } }
        public T2 Value2 { get { return _value2; } }
        public T3 Value3 { get { return _value3; } }

        public override bool Equals(object obj)
        {
            // The as cast gives null for a null argument, an unrelated type or a Trio with other
            // type arguments, so Equals returns false in each of those cases.
            Trio<T1, T2, T3> other = obj as Trio<T1, T2, T3>;
            return other != null
                && EqualityComparer<T1>.Default.Equals(_value1, other._value1)
                && EqualityComparer<T2>.Default.Equals(_value2, other._value2)
                && EqualityComparer<T3>.Default.Equals(_value3, other._value3);
        }

        public override int GetHashCode()
        {
            // The first hash is weighted by 961 (31 * 31) and the second by 31, then all three are
            // combined with XOR; for example hashes 1, 2 and 3 give 961 ^ 62 ^ 3 = 1020. Equal
            // trios use the same default comparers, so they get equal hashes.
            return EqualityComparer<T1>.Default.GetHashCode(_value1) * 31 * 31
                ^ EqualityComparer<T2>.Default.GetHashCode(_value2) * 31
                ^ EqualityComparer<T3>.Default.GetHashCode(_value3);
        }
    }
}
