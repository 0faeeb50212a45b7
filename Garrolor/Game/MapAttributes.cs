/*
 * Holds a map offset and a selected tile id, and marks itself changed whenever either is set, even
 * to the same value. IsChanged goes back to false only when a caller sets it.
 */
using UnityEngine;


namespace Garrolor.Game
{
    /// <summary>
    /// Атрибуты карты.
    /// </summary>
    public class MapAttributes
    {
        private Vector2 _offset;
        private bool _isChanged;
        /// <summary>
        /// Starts with no tile selected.
        /// </summary>
        private TileId _tileId = TileId.Invalid;

        /// <summary>
        /// The constructor leaves IsChanged false.
        /// </summary>
        public MapAttributes(Vector2 offset)
        { _offset = offset; }

        public Vector2 Offset
        {
            get { return _offset; }
            set { _offset = value; _isChanged = true; }
        }

        public TileId SelectedTileId
        {
            get { return _tileId; }
            set { _tileId = value; _isChanged = true; }
        }

        public bool IsChanged
        {
            get { return _isChanged; }
            set { _isChanged = value; }
        }
    } // MapAttributes
} // Garrolor.Game
