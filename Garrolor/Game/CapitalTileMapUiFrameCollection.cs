/*
 * Shows an emblem frame over Palace and Castle tiles that belong to other players, raised above an
 * enemy unit group standing on the tile. Frames are created in UpdateFrames and dropped in
 * ReleaseInvisibleFrames once a tile is missing, neutral, or has no known owner. Unit group and
 * user events only set the _needUpdate flag. LateUpdate then recomputes each frame's height offset
 * at most once per rendered frame.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    internal class CapitalTileMapUiFrameCollection : MapUiFrameCollection<IUnityUiFrameCapital>
    {
        //--------------------------------------------------------------------------------------------------------------------------------

        private bool _needUpdate;

        //--------------------------------------------------------------------------------------------------------------------------------

        protected override void SubscribeEvents()
        {
            base.SubscribeEvents();

            // These handlers go through GameInfo.Instance rather than the GameInfo property, and
            // UnsubscribeEvents has to detach from the same collections.
            GameInfo.Instance.UnitManager.Groups.ObjectAdded += GroupAddCallback;
            GameInfo.Instance.UnitManager.Groups.ObjectRemoved += GroupRemoveCallback;
            GameInfo.Instance.UnitManager.Groups.ObjectChanged += GroupChangeCallback;
            GameInfo.Instance.Users.ObjectChanged += UserChangeCallback;
        }

        //--------------------------------------------------------------------------------------------------------------------------------

        protected override void UnsubscribeEvents()
        {
            base.UnsubscribeEvents();

            GameInfo.Instance.UnitManager.Groups.ObjectAdded -= GroupAddCallback;
            GameInfo.Instance.UnitManager.Groups.ObjectRemoved -= GroupRemoveCallback;
            GameInfo.Instance.UnitManager.Groups.ObjectChanged -= GroupChangeCallback;
            GameInfo.Instance.Users.ObjectChanged -= UserChangeCallback;
        }

        //--------------------------------------------------------------------------------------------------------------------------------

        protected override void ReleaseInvisibleFrames()
        {
            // Keys are gathered into the shared TempFrames list and released in a second loop, so
            // ReleaseFrame runs only after the enumeration of Keys has finished.
            TempFrames.Clear();

            foreach (var pair in Keys)
            {
                var tile = MapView.Model.GetValue(pair);
                // A missing tile maps to user id 0. Any one of the three conditions below releases
                // the frame.
                var userId = (tile != null) ? tile.UserId : 0;
                var user = GameInfo.Users.GetValue(userId);
                if (tile == null || tile.IsNetural || user == null)
                {
                    TempFrames.Add(pair);
                }
            }

            foreach (var framePosition in TempFrames)
            {
                ReleaseFrame(framePosition);
            }
        }

        //--------------------------------------------------------------------------------------------------------------------------------

        protected override void UpdateFrames()
        {
            // Only tile views currently held by the map view are scanned, so capitals that are off
            // screen get no new frame.
            foreach (var tileView in MapView)
            {

                var info = tileView.Model;
                var building = tileView.Model.Building;
                if (building == null)
                {
                    continue;
                }
                
                // update capital
                if (info.BuildingType == TileBuildingId.Palace || info.BuildingType == TileBuildingId.Castle)
                {
                    // A frame is created only when the tile has none yet, the building's UserId is
                    // not -3, the tile is not owned by the local player, and a root transform
                    // exists to anchor to.
                    if (!Contains(building.Position) && building.UserId != -3 && info.UserId != GameInfo.Player.Id && 
                        tileView.RootTransform != null)
                    {
                        IUserInfo capitalUser = null;
                        // If the owner is not in Users, no frame is made now and the tile is tried
                        // again on the next Update.
                        if (GameInfo.Users.TryGetValue(info.UserId, out capitalUser))
                        {
                            // The starting offset is set here, and UpdateFramesInner keeps it
                            // current afterward.
                            float offset = GetOffsetY(building.Position);

                            var frame = GameUi.MapFrames.CreateCapitalTileMenuFrame(capitalUser, GameResources.UserEmblems, tileView.RootTransform, tileView.Building.RoofOffset);
                            frame.AdditionalOffsetY = offset;
                            AddFrame(building.Position, frame);
                        }
                    }
                }
            }
        }

        //--------------------------------------------------------------------------------------------------------------------------------

        private void LateUpdate()
        {
            // LateUpdate runs after all Update calls in a frame, so several group or user events
            // in one frame cause a single UpdateFramesInner pass.
            if (_needUpdate)
            {
                _needUpdate = false;
                UpdateFramesInner();
            }
        }

        //--------------------------------------------------------------------------------------------------------------------------------

        private float GetOffsetY(TileId tileId)
        {
            float offset = 0;
            var tile = MapView.Model.GetValue(tileId);

            // Only tiles whose owner is an enemy get a lift. The tile is dereferenced without a
            // null check, so callers pass positions that have a tile.
            if (GameInfo.Users.GetRelation(tile.UserId) == UserRelationTypeId.ENEMY)
            {
                var tileView = MapView[tileId];
                var tileInfo = tileView.Model;
                var upm = GameInfo.Instance.UnitManager;
                // If no group stands on the tile, the offset stays 0.
                var group = upm.Groups.SelectOne(tileInfo.Position);
                if (group != null)
                {
                    float height = UnityUiHelper.GetGroupHeight(group, ResolveDependency<IGameResources>());
                    // The frame is lifted to 0.5 above the group's top, measured from the roof.
                    // For example, height 2.0 and RoofOffset 1.2 give 2.0 + 0.5 - 1.2 = 1.3, and a
                    // height of 0 gives 0.
                    offset = height > 0 ? height + 0.5f - tileView.Building.RoofOffset : 0;
                }
            }

            return offset;
        }

        //--------------------------------------------------------------------------------------------------------------------------------

        private void UpdateFramesInner()
        {
            foreach(var pair in Keys)
            {
                var tileInfo = MapView.Model.GetValue(pair);
                // Tiles owned by the local player are skipped, matching UpdateFrames, which never
                // creates frames for them.
                if(tileInfo != null && tileInfo.UserId != GameInfo.Player.Id)
                {
                    float offset = GetOffsetY(pair);
                    var frame = GetFrame(pair);
                    // The 0.01 tolerance skips redraws for tiny float changes. For example, a
                    // stored 1.3 against a new 1.305 leaves the frame as it is.
                    if(Mathf.Abs(frame.AdditionalOffsetY - offset) > 0.01f)
                    {
                        frame.AdditionalOffsetY = offset;
                        frame.UpdateFrame();
                    }
                }
            }
        }

        //--------------------------------------------------------------------------------------------------------------------------------
        
        private void GroupAddCallback(object sender, RemoteObjectEventArgs<UnitGroup> remoteObjectEventArgs)
        {
            // Only the flag is set here; LateUpdate does the work.
            _needUpdate = true;
        }

        //--------------------------------------------------------------------------------------------------------------------------------

        private void GroupRemoveCallback(object sender, RemoteObjectEventArgs<UnitGroup> remoteObjectEventArgs)
        {
            _needUpdate = true;
        }

        //--------------------------------------------------------------------------------------------------------------------------------

        private void GroupChangeCallback(object sender, RemoteObjectEventArgs<UnitGroup> remoteObjectEventArgs)
        {
            _needUpdate = true;
        }

        //--------------------------------------------------------------------------------------------------------------------------------

        private void UserChangeCallback(object sender, RemoteObjectEventArgs<IUserInfo> remoteObjectEventArgs)
        {
            _needUpdate = true;
        }

        //--------------------------------------------------------------------------------------------------------------------------------
    }
}
