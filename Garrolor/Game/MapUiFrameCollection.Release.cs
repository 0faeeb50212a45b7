/*
 * Frees the UI frames kept per map position in _uiFrames, either one at a time or all at once.
 * Each frame is disposed once it leaves the dictionary.
 */
namespace Garrolor.Game
{
    internal abstract partial class MapUiFrameCollection<T>
    {
        //--------------------------------------------------------------------------------------------------------------------------------

        protected void ReleaseFrame(TileId framePosition)
        {
            T frame;
            // A position without a frame is ignored, so releasing the same position twice does no
            // harm.
            if (_uiFrames.TryGetValue(framePosition, out frame))
            {
                _uiFrames.Remove(framePosition);
                frame.Dispose();
            }
        }

        //--------------------------------------------------------------------------------------------------------------------------------

        protected void ReleaseAllFrames()
        {
            foreach (var frame in _uiFrames.Values)
            {
                frame.Dispose();
            }
            // Cleared only after the loop, because removing entries while enumerating Values would
            // throw.
            _uiFrames.Clear();
        }

        //--------------------------------------------------------------------------------------------------------------------------------
    }
}
