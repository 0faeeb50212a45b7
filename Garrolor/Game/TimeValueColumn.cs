/*
 * Wraps seconds so a list column sorts by the number but shows a localized duration.
 */
using System;

namespace Garrolor.Game
{
    /// <summary>A list view column value of a time in seconds.</summary>
    public class TimeValueColumn : IComparable
    {
        private readonly long _seconds;

        public TimeValueColumn(long seconds)
        {
            _seconds = seconds;
        }

        public int CompareTo(object obj)
        {
            // A null argument or one of another type throws instead of comparing.
            return _seconds.CompareTo(((TimeValueColumn)obj)._seconds);
        }

        public override string ToString()
        {
            return MessageHelpers.GetLocalizedTimeSpan(TimeSpan.FromSeconds(_seconds));
        }
    }
}
