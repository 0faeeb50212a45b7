/*
 * Static helpers that measure a unit model's height and tint team-colored materials on its
 * renderers. UnitResourceColorization picks a strategy from the unit type and hero type. It may
 * tint materials whose names contain "_color", tint fixed material slots, or do nothing. The
 * named-child colorizers recolor one material slot on renderers found by object name.
 */
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    public static class UnitResourceHelper
    {
        #region Public
        /// <summary>
        /// Height is each renderer's world-space bounds extent on y, over the object and its
        /// children, and the largest wins. For example, renderers 1.2 and 0.8 tall give 1.2, and no
        /// renderers give 0.
        /// </summary>
        public static float GetMaxMeshHeightInChildren(GameObject gameObject)
        {
            var renderers = gameObject.GetComponentsInChildren<Renderer>();
            var maxHeight = 0f;

            for (int idx = 0; idx < renderers.Length; idx++)
            {
                var currHeight = renderers[idx].bounds.max.y - renderers[idx].bounds.min.y;
                if (maxHeight < currHeight)
                    maxHeight = currHeight;
            }

            return maxHeight;
        }
		
        public static void UnitResourceColorization(IUnityResource resource, Color color, HeroTypeId heroType, UnitTypeId unitType, bool isMapView)
        {
            // Only tile units branch on hero type. Overpass units use name-based tinting, and
            // every other unit type uses material slot 1.
            if (unitType == UnitTypeId.TileUnit)
            {
                switch (heroType)
                {
                    case HeroTypeId.HeroPHP:
                        ColorizeTransformByName(resource, color);
                        break;
                    case HeroTypeId.HeroC:
                        DeffenderResourceColorizer(resource, color); 
                        break;
                    case HeroTypeId.HeroCSharp:
                        ColorizeTransformByName(resource, color);
                        break;
                    case HeroTypeId.HeroCPP:
                        ColorizeTransformByName(resource, color);
                        break;
                    // HeroTypeId.None leaves the resource untouched.
                    case HeroTypeId.None:
                        return;
                    default:
                        DefaultResourceColorizer(resource, color);
                        break;
                }
            }
            else if (unitType == UnitTypeId.Overpass)
            {
                ColorizeTransformByName(resource, color);
            }
            else
            {
                DefaultResourceColorizer(resource, color);
            }
        }

        static void DefaultResourceColorizer(IUnityResource resource, Color color)
        {
          // Only the first SkinnedMeshRenderer found is tinted; a model without one is left
          // unchanged.
          var skinned= resource.RootTransform.gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
          if (skinned != null)
          {
              // Renderer.materials returns this renderer's own material instances, so the color
              // change does not reach other objects sharing the source material. Slot 1 must
              // exist.
              skinned.materials[1].color = color;
          }
        }
        
        static void DeffenderResourceColorizer(IUnityResource resource, Color color)
        {
            var skinned= resource.RootTransform.gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
            if (skinned != null)
            {
                skinned.materials[1].color = color;
                // This model gets both slot 1 and slot 3 tinted, so its renderer needs at least
                // four materials.
                skinned.materials[3].color = color;
            }
        }

        #endregion

        #region Helper functions

        static void BarbarianUnitColorizer(IUnityResource resource, Color color)
        {
            ColorizeTransform(resource, "Object023", color, 0);
            ColorizeTransform(resource, "Object020", color, 0);
            ColorizeTransform(resource, "Object021", color, 0);
            ColorizeTransform(resource, "Object022", color, 0);
        }

        static void EngineerUnitColorizer(IUnityResource resource, Color color)
        {
            ColorizeTransform(resource, "Object064", color, 0);
            ColorizeTransform(resource, "Object057", color, 0);
            ColorizeTransform(resource, "Barbarian001", color, 0);
            ColorizeTransform(resource, "Object061", color, 0);
            ColorizeTransform(resource, "Object046", color, 0);
        }

        static void GeneralUnitColorizer(IUnityResource resource, Color color)
        {
            ColorizeTransform(resource, "Object002", color, 1);
            ColorizeTransform(resource, "Object003", color, 1);
            ColorizeTransform(resource, "Object004", color, 1);
            ColorizeTransform(resource, "Object005", color, 0);
        }

        /// <summary>
        /// Looks up a renderer by GameObject name under the resource root and tints the given
        /// material slot. Nothing happens when no renderer has that name.
        /// </summary>
        static void ColorizeTransform(IUnityResource resource, string childName, Color color, int materialIndex)
        {
            var target = FindTransformInHierarchy(resource.RootTransform, childName);
            if (target != null)
            {
                target.materials[materialIndex].color = color;
            }
        }

        static Renderer FindTransformInHierarchy(Transform parrent, string name)
        {
            // Searches the root and all of its descendants and returns the first renderer whose
            // name matches exactly.
            var renderers = parrent.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i].name == name)
                    return renderers[i];
            }

            return null;
        }

        static void ColorizeTransformByName(IUnityResource resource, Color color)
        {
            var renderers = resource.RootTransform.gameObject.GetComponentInChildren<SkinnedMeshRenderer>().materials;
            foreach (var item in renderers)
            {
                // Material names are matched by substring, which still matches the per-renderer
                // instances that materials returns.
                if (item.name.Contains("_color"))
                    item.color = color;
            }
        }
        #endregion
    }
}
