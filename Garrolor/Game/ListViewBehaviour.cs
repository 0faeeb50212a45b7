using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>
    /// A table: rows made from a prefab, the column values of each row, column headers.
    /// Clicking a header sorts the rows by that column (again: the other way round).
    /// </summary>
    public class ListViewBehaviour : MonoBehaviour
    {
        [Serializable]
        public class ColumnHeader
        {
            [SerializeField]
            private Text _caption;

            public string Caption
            {
                get { return _caption.text; }
                set { _caption.text = value; }
            }
        }

        private class Row
        {
            public GameObject Element;
            /// <summary>
            /// Column index to sort value; a column never set counts as null.
            /// </summary>
            public readonly Dictionary<int, object> Columns = new Dictionary<int, object>();
        }

        [SerializeField]
        private Transform _contentRoot;

        [SerializeField]
        private GameObject _rowPrefab;

        [SerializeField]
        private ColumnHeader[] _headers;

        private readonly List<Row> _rows = new List<Row>();
        private int _sortColumn = -1;
        private bool _sortDescending;

        protected ColumnHeader[] Headers
        {
            get { return _headers; }
        }

        /// <summary>Adds a row at the end; index is its number in the order of adding.</summary>
        protected GameObject AddRow(out int index)
        {
            var element = Instantiate(_rowPrefab);
            // false keeps the prefab's local layout rather than its world position.
            element.transform.SetParent(_contentRoot, false);
            element.SetActive(true);

            // The index stays valid until Clear; sorting moves siblings, never the order of _rows.
            index = _rows.Count;
            _rows.Add(new Row { Element = element });
            return element;
        }

        /// <summary>Sets the value of a column of a row (what the row is sorted by).</summary>
        protected void AddColumn(int rowIndex, int columnIndex, object value)
        {
            _rows[rowIndex].Columns[columnIndex] = value;
        }

        /// <summary>The row of the given number in the order of adding.</summary>
        public GameObject GetElementAt(int index)
        {
            return _rows[index].Element;
        }

        public void Clear()
        {
            foreach (var row in _rows)
            {
                Destroy(row.Element);
            }
            _rows.Clear();
        }

        /// <summary>Header button handler: sorts the rows by the column.</summary>
        public void OnHeaderClicked(int columnIndex)
        {
            // The same column again flips the direction; a new column starts ascending.
            _sortDescending = columnIndex == _sortColumn && !_sortDescending;
            _sortColumn = columnIndex;

            // Sorts a copy so the indices handed out by AddRow keep their rows.
            var sorted = new List<Row>(_rows);
            sorted.Sort((a, b) => CompareColumns(a, b, columnIndex) * (_sortDescending ? -1 : 1));
            foreach (var row in sorted)
            {
                // Moving each row last in turn leaves the rows as siblings in sorted order.
                row.Element.transform.SetAsLastSibling();
            }
        }

        private static int CompareColumns(Row a, Row b, int columnIndex)
        {
            object valueA, valueB;
            a.Columns.TryGetValue(columnIndex, out valueA);
            b.Columns.TryGetValue(columnIndex, out valueB);

            // Null or missing values sort before any value; two nulls are equal.
            if (valueA == null || valueB == null)
            {
                return (valueA == null ? 0 : 1) - (valueB == null ? 0 : 1);
            }

            var comparable = valueA as IComparable;
            // Only values of one type compare natively; otherwise they compare as text in the
            // current culture, so 10 sorts before 9.
            if (comparable != null && valueA.GetType() == valueB.GetType())
            {
                return comparable.CompareTo(valueB);
            }
            return string.Compare(valueA.ToString(), valueB.ToString(), StringComparison.CurrentCulture);
        }
    }
}
