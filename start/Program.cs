// The start example: plays the Unity player's part. It creates the GameObject with AppRoot, the
// behaviour the player creates first, and runs frames until the application quits or the given
// number of seconds (default 5) has passed. Debug.Log output goes to the console.
// A second argument, a server URL, is stored in the user settings that point the client at a
// server of the user's choice (ServerApi.ServerId = Custom, ServerApi.ServerUrl).
using System.Globalization;
using Garrolor.Game;
using UnityEngine;

double seconds = args.Length > 0 ? double.Parse(args[0], CultureInfo.InvariantCulture) : 5;
if (args.Length > 1)
{
    PlayerPrefs.SetString("ServerApi.ServerId", "Custom");
    PlayerPrefs.SetString("ServerApi.ServerUrl", args[1]);
}
new GameObject("AppRoot").AddComponent<AppRoot>();
UnityPlayer.Run(seconds);
