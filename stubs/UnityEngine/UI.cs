// Part of the plain stand-in for the Unity engine (not Unity's code).
namespace UnityEngine.UI
{
    // Nothing is clicked: the game only hands buttons around.
    public class Button : MonoBehaviour
    {
    }

    // Only read by the game; the canvas is not scaled.
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : MonoBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);

        public float matchWidthOrHeight { get; set; }
    }
}
