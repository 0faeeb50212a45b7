/*
 * Declares scene management by name: checking, fetching, activating and unloading scenes, and
 * loading them as an asynchronous operation with an optional owner that defaults to null.
 */
namespace PrineFen.Foundation.Unity
{
    public interface IUnitySceneManager
    {
        IUnityScene[] Scenes { get; }

        bool IsSceneLoaded(string sceneName);

        IUnityScene GetActiveScene();

        IUnityScene GetScene(string sceneName);

        IAsyncOperation<IUnityScene> LoadScene(string sceneName, object owner = null);

        bool UnloadScene(string sceneName);

        bool SetActiveScene(string sceneName);
    }
}
