/*
 * Creates the WwwServerApi service on the given root object, initializes it with the device id and
 * cryptographic service, and returns it as IServerApi.
 */
namespace Garrolor.Game
{
    using UnityEngine;
    using PrineFen.Foundation.Unity;
    public static class ServerApiRoot
    {
        public static IServerApi InitializeServerApi(GameObject serviceRoot, string deviceUniqueId, ICryptographicService cryptographicService)
        {
            var serverApi = UnityUtility.CreateServiceManager<WwwServerApi>(serviceRoot, true);
            serverApi.Initialize(deviceUniqueId, cryptographicService);

            return serverApi;
        }
    }
}
