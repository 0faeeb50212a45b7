/*
 * Declares the interfaces that individual prefab resources expose. Each interface extends
 * IUnityGameView and IUnityResource and adds the Unity components, child objects or pivot
 * transforms that callers use to place, animate or toggle that resource.
 */
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game.Resources {

    public interface IBonusChestResource : IUnityGameView, IUnityResource {

        Animator Animator { get; }

        GameObject Glow { get; }

    }

    public interface IGarrisonFrameResource : IUnityGameView, IUnityResource {

        string Text { get; set; }

    }

    public interface IResourceBoxResource : IUnityGameView, IUnityResource {

        GameObject IntractableBox { get; }

        GameObject NotIntractableBox { get; }

        Animator Animator { get; }

        Collider Collider { get; }

    }

    /// <summary>
    /// The array lengths are not fixed here, so callers that index PropPivots, UnitRespawn or
    /// UnitPosition depend on how many transforms each prefab actually supplies.
    /// </summary>
    public interface ISubtileBuildingResource : IUnityGameView, IUnityResource {

        Transform[] PropPivots { get; }

        Transform[] UnitRespawn { get; }

        Transform[] UnitPosition { get; }

        float RoofOffset { get; }

        bool IsIdleAnimationEnabled { get; set; }

    }

    public interface ISubtileDataResource : IUnityGameView, IUnityResource {

        Collider SubtileCollider { get; }

    }

    /// <summary>
    /// Prop pivots come in three arrays sorted by size, separate from the single building pivot and
    /// from the unit pivots.
    /// </summary>
    public interface ITileBasementResource : IUnityGameView, IUnityResource {

        Transform BuildingPivot { get; }

        Transform[] PropPivotsSmall { get; }

        Transform[] PropPivotsMedium { get; }

        Transform[] PropPivotsLarge { get; }

        Transform[] UnitPivots { get; }

    }

    public interface ITileRoadsResource : IUnityGameView, IUnityResource {

        bool SetSideEnabled(int sideIndex, bool enabled);

        void SetMaterial(Material m);

    }

}
