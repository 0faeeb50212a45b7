using System;

namespace Garrolor.Game
{
    /// <summary>A list view column value from a minimum to a maximum; sorted by the minimum, then the maximum.</summary>
    public class RangeValueColumn : IComparable
    {
        private readonly int _min;
        private readonly int _max;

        public RangeValueColumn(int min, int max)
        {
            _min = min;
            _max = max;
        }

        public int CompareTo(object obj)
        {
            // Throws InvalidCastException for another type and NullReferenceException for null.
            var other = (RangeValueColumn)obj;
            // Example: (1, 5) sorts before (1, 7), and both sort before (2, 3).
            return _min != other._min ? _min.CompareTo(other._min) : _max.CompareTo(other._max);
        }

        public override string ToString()
        {
            return string.Format("{0} - {1}", _min, _max);
        }
    }
}
