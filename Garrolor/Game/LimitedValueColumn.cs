using System;

namespace Garrolor.Game
{
    /// <summary>A list view column value of a count out of a limit; sorted by the count, then the limit.</summary>
    public class LimitedValueColumn : IComparable
    {
        private readonly LimitedValue _value;

        public LimitedValueColumn(LimitedValue value)
        {
            _value = value;
        }

        public int CompareTo(object obj)
        {
            // obj must be a LimitedValueColumn; anything else, or null, throws.
            var other = ((LimitedValueColumn)obj)._value;
            // Count first, limit breaks ties: 3/10 sorts before 5/5, and 3/5 before 3/10.
            return _value.Value != other.Value ? _value.Value.CompareTo(other.Value) : _value.MaxValue.CompareTo(other.MaxValue);
        }

        public override string ToString()
        {
            return string.Format("{0}/{1}", _value.Value, _value.MaxValue);
        }
    }
}
