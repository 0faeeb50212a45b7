/*
 * Shows a map sign on a tile. The sign resource is loaded once, on the first reset, from the
 * parent collection's game resources. It is parented to this view at its origin, and the view sits
 * 0.2 above the tile. Dispose releases the resource.
 */
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    /// <summary>
    /// Represents the common Garrolor map object.
    /// </summary>
    internal class GarrolorMapSignView : GarrolorMapObject, IMapSignObject
    {
        private IUnityResource _mapSign;
        
        #region Method_UnityMonoBehaviour

        protected override void OnReset(object arg)
        {
            base.OnReset(arg);

            // The resource is kept across resets and is created only when it is missing.
            if(_mapSign == null)
            {
                // GetParentCollection is null when the view manager is not a
                // GarrolorMapSignViewCollection.
                IGameResources gameResources = GetParentCollection().GameResources;
                _mapSign = gameResources.GetResource(gameResources.GetObjectTypeId(ObjectTypeId.MapSign));
                _mapSign.ParentTransform = transform;
                // Zero is relative to the parent transform, so the sign sits at this view's
                // origin.
                _mapSign.Position = Vector3.zero;
            }
        }

        
        #endregion

        
        #region Methods_GarrolorMapObject

        protected override Vector3 GetUnityPosition (Vector2 tilePosition2d)
        {
            // 0.2 is the height above the tile surface.
            float offsetY = 0.2f;
            return UnityTileHelpers.Tile2UnityPosition(tilePosition2d, offsetY);
        }

        #endregion

        
        #region Methods_GarrolorMapObject
        private GarrolorMapSignViewCollection GetParentCollection() { return GetViewManager() as GarrolorMapSignViewCollection; }

        #endregion

        
        #region Methods_BaseMonobehaviour

        protected override void Dispose(bool disposing)
        {
            if(_mapSign != null)
            {
                _mapSign.Dispose();
                // Clearing the field means a second Dispose call does not dispose the resource
                // again.
                _mapSign = null;
            }

            base.Dispose(disposing);
        }
        #endregion
    }    
}
