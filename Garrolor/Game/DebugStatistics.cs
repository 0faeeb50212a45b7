using PrineFen.Foundation.Unity;


namespace Garrolor.Game
{
   /// Debug service; the map states hand it the navigation of the map in use.
   public class DebugStatistics : UnityServiceManager
   {
      private IMapNavigationTools _mapNavigationTools;

      public IMapNavigationTools MapNavigationTools
      {
         get { return _mapNavigationTools; }
      }

      /// <summary>
      /// Replaces any earlier value, and null clears it. Readers of MapNavigationTools must allow
      /// for null.
      /// </summary>
      public void SetMapNavigationTools(IMapNavigationTools mapNavigationTools)
      {
         _mapNavigationTools = mapNavigationTools;
      }
   }
}
