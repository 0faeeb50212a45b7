/*
 * Shows one UnitRoute as a set of waypoint objects. OnReset disposes the old waypoints and sizes a
 * slot array to the route's count. OnUpdate then disposes waypoints that are already passed and
 * creates or refreshes the rest. Destroying the object disposes every waypoint.
 */
using UnityEngine;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
  internal class WorldRouteView : GameView<UnitRoute>
  {
    private IGameResources _gameResources;
    private WorldRouteWaypoint[] _waypoints;

    ////- Public -/////

    internal void Initialize(IGameResources gameResources)
    {
      _gameResources = gameResources;
      transform.localPosition = Vector3.zero;
    }

    protected override void OnUpdate()
    {
      var length = Model.Count;
      for (int i = 0; i < length; i++)
      {
        var waypoint = _waypoints[i];
        // Slots below CurrentWaypointIndex are passed. With Count 5 and index 2, waypoints 0 and 1
        // are disposed and waypoints 2 to 4 are created or updated.
        if (i < Model.CurrentWaypointIndex)
        {
          if (waypoint != null)
          {
            waypoint.Dispose();
            _waypoints[i] = null;
          }
        }
        else
        {
          if (waypoint == null)
          {
            waypoint = new WorldRouteWaypoint(_gameResources, Model, i, transform);
            _waypoints[i] = waypoint;
          }
          else
          {
            waypoint.Update();
          }
        }
      }
    }

    protected override void OnReset(object arg)
    {
      base.OnReset(arg);
      // Old waypoints are disposed before the array is replaced, otherwise their objects would
      // outlive the reset.
      RemoveAllWaypoints();
      if (Model != null)
      {
        _waypoints = new WorldRouteWaypoint[Model.Count];
      }
      OnUpdate();
    }

    ////- Private -/////

    private void OnDestroy()
    {
      RemoveAllWaypoints();
      _gameResources = null;
      Dispose();
    }

    private void RemoveAllWaypoints()
    {
      if (_waypoints != null)
      {
        foreach (var waypoint in _waypoints)
        {
          waypoint?.Dispose();
        }
        _waypoints = null;
      }
    }
  }
}
