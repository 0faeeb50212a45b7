using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using PrineFen.Foundation;
using PrineFen.Foundation.Unity;


namespace Garrolor.Game
{
    /// <summary>
    /// Базовый класс для карты, представленный слоями GameObject.
    /// </summary>
    internal abstract class GarrolorMapView<T> : GarrolorMapView, ITileMapView<T>
        where T : class, ITileView
    {
        #region Properties

        /// <summary>
        /// Получает вид для объекта с указанным идентификатором.
        /// </summary>
        /// <param name="tileId">Идентификатор объекта.</param>
        /// <returns>Вид или null при его отсутствии в текущий момент.</returns>
        public new T this[TileId tileId]
        {
            // Views are keyed by the TileId hash code. Every lookup must use the same key that
            // AddOrUpdateView stores them under.
            get { return base.GetViewUnsafe(tileId.GetHashCode()) as T; }
        }

        #endregion // Properties



        #region Methods

        /// <summary>
        /// Возвращает вид для объекта с указанной позицией.
        /// </summary>
        /// <param name="tileId">Нормализованная позиция объекта.</param>
        /// <returns>Вид или null при его отсутствии в текущий момент.</returns>
        public new T GetView(TileId tileId)
        {
            GameView view;
            if (TryGetView(tileId.GetHashCode(), out view))
                return view as T;
            // Null is returned both when no view exists and when the view is not a T.
            return default(T);
        }

        /// <summary>
        /// Выполняет пересечение луча с видом.
        /// </summary>
        /// <param name="ray">Луч.</param>
        /// <param name="tile">Результат.</param>
        /// <returns>true - пересечение выполнено; иначе, false.</returns>
        public bool Raycast(Ray ray, out T tile)
        {
            RaycastHit hitInfo;
            // Only Tile-layer colliders within 100 units are hit. Views on the MapObject or Unit
            // layers are ignored.
            if (Physics.Raycast(ray, out hitInfo, 100f, LayerMask.GetMask("Tile")))
            {
                tile = UnityExtensions.GetComponentInParent<T>(hitInfo.transform, false, false);
                return (tile != null);
            }

            tile = default(T);
            return false;
        }

        /// <summary>
        /// Возвращает интератор для перебора всех видов.
        /// </summary>
        /// <returns>Интератор.</returns>
        public new IEnumerator<T> GetEnumerator()
        {
            foreach (var view in GetViews())
            {
                // Views that are not a T are yielded as null, not skipped.
                yield return view as T;
            }
        }

        #endregion
    } // GarrolorMapView
} // Garrolor.Game
