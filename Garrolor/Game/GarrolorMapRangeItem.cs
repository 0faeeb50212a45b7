/*
 * Draws edge highlights on one tile inside an action radius, using up to six resources, one per
 * hex side. OnReset reads the tile type, releases any earlier highlights and rebuilds them from
 * the parent collection's center and radius. Dispose releases them. A side whose neighbor lies
 * outside the radius gets the damaged-side resource. A side whose neighbor lies inside the radius
 * gets the normal one under the conditions in CreateResources.
 */
using UnityEngine;

using Garrolor.Game.Resources;
using PrineFen.Foundation.Unity;


namespace Garrolor.Game
{
    /// <summary>
    /// Элемент отображения радиуса действия на тайле.
    /// </summary>
    internal class GarrolorMapRangeItem : GarrolorMapObject, IMapRangeItem
    {
        #region Constants

        /// <summary>
        /// This is the local offset of each highlight under this object, and its y part also raises
        /// the view's own height.
        /// </summary>
        private static readonly Vector3 _tileOffset = new Vector3(0.0f, 0.275f);

        #endregion // Constants

        #region Fields

        /// <summary>
        /// Тип тайла.
        /// </summary>
        private TileTypeId _tileType;

        /// <summary>
        /// Видимые выделения тайла по краям.
        /// </summary>
        private IUnityResource[] _selectionResources = new IUnityResource[6];

        #endregion // Fields



        #region Properties

        protected GarrolorMapRangeItemCollection ParentCollection
        { get { return GetViewManager() as GarrolorMapRangeItemCollection; } }

        #endregion



        #region Methods

        protected override Vector3 GetUnityPosition(Vector2 tilePosition2d)
        {
            // Total height is 0.2 + 0.275 = 0.475 units above the tile plane.
            float yOffset = 0.2f + _tileOffset.y;
            Vector3 position = UnityTileHelpers.Tile2UnityPosition(tilePosition2d, yOffset);

            return position;
        }

        protected override void OnReset(object arg)
        {
            base.OnReset(arg);

            ParseArgs(arg);
            ClearResources();
            CreateResources();
        }

        protected override void Dispose(bool disposing)
        {
            ClearResources();

            base.Dispose(disposing);
        }

        private void ParseArgs(object arg)
        {
            // Expects a TileInfo argument, and its tile type decides whether any highlights are
            // built.
            _tileType = (arg as TileInfo).Type;
        }

        /// <summary>
        /// Освобождает ресурсы.
        /// </summary>
        private void ClearResources()
        {
            // Each slot is disposed and nulled. SetResource fills only empty slots, so the next
            // build creates fresh resources.
            for (int i = 0; i < _selectionResources.Length; ++i)
            {
                _selectionResources[i]?.Dispose();
                _selectionResources[i] = null;
            }
        }

        /// <summary>
        /// Создает видимые выделения краев тайла, указывающие, с каких сторон доступны атаки.
        /// </summary>
        private void CreateResources()
        {
            // Tiles whose type fails IsNotWaterAndUnreachableTile get no highlights at all.
            if (!_tileType.IsNotWaterAndUnreachableTile())
                return;

            int selectionId = ParentCollection.GameResources.GetObjectTypeId(ObjectTypeId.BackgroundHighlightSide);
            int notSelectionId = ParentCollection.GameResources.GetObjectTypeId(ObjectTypeId.BackgroundHighlightSideDamaged);

            var center = ParentCollection.CenterTileId;
            int radius = ParentCollection.Radius;

            for (int i = 0; i < 6; ++i) // по всем сторонам
            {
                // The neighbor index i also sets that side's rotation in SetResource, at 60
                // degrees per step.
                var side = MapPosition.GetNeighborId(i);

                if (center.GetDistance(side) <= radius)
                {
                    var sideTile = GameInfo.Instance.Map.GetValue(side);
                    bool doesSideTileExist = sideTile != null;

                    // Inside the radius, sides 0 to 2 are always highlighted. Sides 3 to 5 are
                    // highlighted only when the neighbor tile exists and its type fails
                    // IsNotWaterAndUnreachableTile.
                    if ((i < 3) || (doesSideTileExist && !sideTile.Type.IsNotWaterAndUnreachableTile()))
                        SetResource(selectionId, i);
                }
                else
                    SetResource(notSelectionId, i);
            }
        }

        private void SetResource(int resourceId, int sideIndex)
        {
            if (_selectionResources[sideIndex] == null)
            {
                _selectionResources[sideIndex] = ParentCollection.GameResources.GetResource(resourceId);
                _selectionResources[sideIndex].RootTransform.SetParent(transform);
                _selectionResources[sideIndex].RootTransform.localPosition = _tileOffset;
                // For example, side 3 is turned 180 degrees about the vertical axis.
                _selectionResources[sideIndex].Rotation = Quaternion.Euler(0f, 60.0f * sideIndex, 0f);
            }
        }

        #endregion // Methods

    } // GarrolorMapRangeItem
} // Garrolor.Game
