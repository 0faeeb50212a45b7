/*
 * Abstract HUD contract that subclasses implement to show a resource set and count-against-limit
 * pairs for food, builders, storage and realm size.
 */
using UnityEngine;

namespace Garrolor.Game
{
    public abstract class HudUiResources : MonoBehaviour
    {
        public abstract void SetResource(ResourceArray vlaue);

        public abstract void SetLimit(int usedFood, int foodLimit);

        public abstract void SetBuildersLimit(int count, int limit);

        public abstract void SetStorage(int count, int limit);

        public abstract void SetRealmSize(int count, int limit);
    }
}
