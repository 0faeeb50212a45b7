// Part of the plain stand-in for the Unity engine (not Unity's code).
namespace UnityEngine.Assertions
{
    // A failed assertion is logged as an error (Unity's default: raiseExceptions is off).
    public static class Assert
    {
        public static void AreEqual<T>(T expected, T actual)
        {
            if (!System.Collections.Generic.EqualityComparer<T>.Default.Equals(expected, actual))
            {
                Debug.LogError(string.Format("Assertion failed. Values are not equal.\nExpected: {0} == {1}", actual, expected));
            }
        }
    }
}
