using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game {
    abstract partial class UnitAutoBattleEffect {

        // The effect's prefab, placed under this effect at the battle plane's position.
        protected T GetEffectResource<T>(Vector2 position, ObjectTypeId effectId) where T : IUnityResource {
            // effectId is mapped through GetObjectTypeId first. The resource is then parented
            // under this effect before its position is set.
            var effect = _gameResources.GetResource<T>(_gameResources.GetObjectTypeId(effectId));
            effect.ParentTransform = transform;
            effect.Position = position;
            return effect;
        }
    }
}
