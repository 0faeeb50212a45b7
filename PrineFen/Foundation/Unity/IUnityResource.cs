/*
 * Describes a game resource with instance and type ids, a reuse flag and a reset to defaults, plus
 * a factory that creates a GameObject for a given type id.
 */
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    public interface IUnityResource : IUnityGameView
    {
        int Id { get; }
        int TypeId { get; }
        string TypeName { get; }
        bool IsReusable { get; }

        // Methods

        void ResetToDefaults();
    }

    // Factory

    public interface IUnityResourceFactory
    {
        GameObject CreateResource(int resourceTypeId);
    }
}
