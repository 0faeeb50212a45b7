/*
 * Declares a basement that exposes the transform used as its building pivot.
 */
using UnityEngine;

namespace Garrolor.Game {

    public interface ITileBuildingBasement {

        Transform BuildingPivot { get; }

    }

}
