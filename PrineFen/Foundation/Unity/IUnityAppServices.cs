/*
 * Combines the shared app services and tools with Unity-specific audio, resource and scene
 * managers.
 */
namespace PrineFen.Foundation.Unity
{
    public interface IUnityAppServices : IAppServices, IAppTools
    {
        IUnityAudioManager AudioManager { get; }
        IUnityResourceManager ResourceManager { get; }
        IUnitySceneManager SceneManager { get; }
    }
}
