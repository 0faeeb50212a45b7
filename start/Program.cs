// The start example: plays the Unity player's part. It creates the GameObject with AppRoot, the
// behaviour the player creates first, and runs frames until the application quits or the given
// number of seconds (default 5) has passed. Debug.Log output goes to the console.
using System.Globalization;
using Garrolor.Game;
using UnityEngine;

double seconds = args.Length > 0 ? double.Parse(args[0], CultureInfo.InvariantCulture) : 5;
new GameObject("AppRoot").AddComponent<AppRoot>();
UnityPlayer.Run(seconds);
