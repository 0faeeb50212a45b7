using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game {
    /// <summary>
    /// Combines the int type-id lookups and the shared lists with per-game assets. Both Is...Inited
    /// flags go back to false while resources re-init, so a caller that holds this across a game
    /// load should check the flag before each use rather than only once.
    /// </summary>
    public interface IGameResources : IGameResources_ResourceTypes, ISharedResources {
        
        /// <summary>
        /// Returns whether this resource instance is ready to be used. 
        /// True when the SharedDataProvider is not initing, and when the resource initing is completed for the first time.
        /// False when GameDataProvider is initing, and after the next game is loaded and resource re-initing is started again.
        /// </summary>
        bool IsSharedResourcesInited { get; }

        /// <summary>
        /// Returns whether this resource object is ready to be used. 
        /// True when the GameDataProvider is not initing, and when the resource initing is completed for the first time.
        /// False when GameDataProvider is initing, and after the next game is loaded and resource re-initing is started again.
        /// </summary>
        bool IsGameResourcesInited { get; }

        /// <summary>
        /// Sets the asset bundles that contain all resources. Used for Dll Main only.
        /// </summary>
        void SetAssetBundle(AssetBundle assetBundle);

        /// <summary>
        /// Loads and inits user resources. 
        /// </summary>
        IAsyncOperation LoadAndInitSharedResources();

        /// <summary>
        /// Loads and inits game resources and updates automatically after the resource is loaded.
        /// </summary>
        IAsyncOperation LoadAndInitGameResources();
        
        // Avatars

        /// <summary>
        /// Default sprite for the neutral unit avatar. Used when user avatar is unknown;
        /// </summary>
        Sprite BanditsAvatar { get; }

        // Tiles

        /// <summary>
        /// A simple garroloral mesh used for subtiles.
        /// </summary>
        Mesh TileMesh { get; }

        /// <summary>
        /// A simple garroloral mesh used for world tiles.
        /// </summary>
        Mesh WorldTileMesh { get; }

        // Colors & Materials

        /// <summary>
        /// Gets the color used to draw user elements that are not self or enemy.
        /// </summary>
        Color GetUserColor(UserRelationTypeId colorId);

        /// <summary>
        /// Gets the material by its type id.
        /// </summary>
        Material GetWaypointMaterial(WaypointMaterialTypeId materialType);

        /// <summary>
        /// Gets the material for realm select point by its type id.
        /// </summary>
        Material GetRealmSelectMaterial(RealmSelectPointMaterialTypeId materialType);

        /// <summary>
        /// Gets the multi-purpose material for drawing borders, waypoints and routes.
        /// </summary>
        Material GetBorderMaterial(UserRelationTypeId relation);

        /// <summary>
        /// Gets the material for drawing neutral camp borders.
        /// </summary>
        Material GetNeutralCampBorderMaterial();

        /// <summary>
        /// Gets the material for drawing neutral palace borders.
        /// </summary>
        Material GetNeutralPalaceBorderMaterial();

        // Building and Upgrades

        /// <summary>
        /// Gets the building image that is shown on the realm management screen in the right bottom corner by building type.
        /// Also is shown in tooltips to when user clicks on realm management section
        /// Returns null if not found.
        /// </summary>
        Sprite GetBuildingPreviewImage(TileBuildingId buildingId, int level);

        /// <summary>
        /// Gets the building image that is shown on the realm management screen in the right bottom corner by building type.
        /// Also is shown in tooltips to when user clicks on realm management section
        /// Returns null if not found.
        /// </summary>
        Sprite GetRealmUpgradePreviewImage(RealmUpgradeId realmUpgradeId, int level);

        // Hero and Units

        /// <summary>
        /// Gets the height of the hero by its type.
        /// </summary>
        float GetHero3dModelHeight(HeroTypeId type);

        /// <summary>
        /// Gets the preview image of the hero by its type id.
        /// </summary>
        Sprite GetHeroPreviewImage(HeroTypeId type);

        /// <summary>
        /// Gets the icon of the hero by its type id.
        /// </summary>
        Sprite GetHeroIcon(HeroTypeId type);

        /// <summary>
        /// Gets the height of the unit by its type.
        /// </summary>
        float GetUnit3dModelHeight(UnitTypeId type, int level);

        /// <summary>
        /// Gets the icon of the unit by its type and level.
        /// </summary>
        Sprite GetUnitIcon(UnitTypeId type, int level = 1);

        /// <summary>
        /// Gets the preview image of the unit by its type.
        /// </summary>
        Sprite GetUnitPreview(UnitTypeId type, int level = 1);

        /// <summary>
        /// Gets the armor name image object by its type id.
        /// </summary>
        Sprite GetUnitArmorImage(UnitTypeId type, int level = 1);

        // Resources

        /// <summary>
        /// Gets the sprite that is used to display specific resource in user interface.
        /// </summary>
        Sprite GetResourceIcon(ResourceTypeId resourceType);

        /// <summary>
        /// Gets the resource instance by the type id.
        /// </summary>
        IUnityResource GetResource(int resourceTypeId);

        // Commanders

        /// <summary>
        /// Returns the icon of the bonus stat by the stat id.
        /// </summary>
        Sprite GetUnitStatIcon(BattleStatId stat);

        /// <summary>
        /// Gets the icon of the realm upgrade multiplier by the upgrade id.
        /// </summary>
        Sprite GetRealmUpgradeMultiplierIcon(RealmUpgradeId stat);

        /// <summary>
        /// Typed form of GetResource(int). T is bound to IUnityResource, so the result fits
        /// wherever the untyped overload's result does. resourceTypeId has the same int shape as
        /// the ids returned by the IGameResources_ResourceTypes methods.
        /// </summary>
        T GetResource<T>(int resourceTypeId) where T : IUnityResource;

        /// <summary>
        /// A single fixed sprite. Unlike the Get...Icon lookups above, it takes no type id or
        /// level.
        /// </summary>
        Sprite XpIcon { get; }

        /// <summary>
        /// A single fixed sprite, with no id or level argument.
        /// </summary>
        Sprite RatingIcon { get; }


    }

}
