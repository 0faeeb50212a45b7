/*
 * Keeps one battle frame for each unit battle, keyed by the attacker's initial tile. On every base
 * Update it walks all battles and creates a frame once a battle is initialized, has ended
 * preparation, and has both its attacker and defender tile views active. Removing a battle
 * releases its frame, and changing a battle refreshes the frame stored at its attacker position.
 * ReleaseInvisibleFrames does nothing here, so frames leave only through those events, through
 * tile view removal, or when the base Update finds an active map view.
 */
namespace Garrolor.Game
{
    internal class BattleMapUiFrameCollection : MapUiFrameCollection<PrineFen.Foundation.Unity.IUnityUiFrame>
    {
        //--------------------------------------------------------------------------------------------------------------------------------

        internal override void Initialize(GameInfo gameInfo, IGarrolorMapView mapView)
        {
            // The base call stores gameInfo and mapView, resolves dependencies and runs
            // SubscribeEvents; the battle handlers are attached only after that.
            base.Initialize(gameInfo, mapView);

            var battleCollection =  gameInfo.TaskManager.Battles;
            battleCollection.ObjectRemoved += OnBattlesObjectRemoved;
            battleCollection.ObjectChanged += OnBattlesObjectChanged;
        }

        //--------------------------------------------------------------------------------------------------------------------------------

        protected override void UnsubscribeEvents()
        {
            base.UnsubscribeEvents();

            // This must be the same Battles collection that Initialize subscribed to, so that
            // OnDestroy, which calls UnsubscribeEvents, detaches both handlers.
            var battleCollection =  GameInfo.TaskManager.Battles;
            battleCollection.ObjectRemoved -= OnBattlesObjectRemoved;
            battleCollection.ObjectChanged -= OnBattlesObjectChanged;
        }

        //--------------------------------------------------------------------------------------------------------------------------------

        protected override void ReleaseInvisibleFrames()
        {
        }

        //--------------------------------------------------------------------------------------------------------------------------------

        protected override void UpdateFrames()
        {
            var gameInfo = GameInfo;
            var mapView = MapView;
            var gameUi = GameUi;

            // update attack frames
            foreach (UnitBattle ub in gameInfo.TaskManager.Battles)
            {
                // Battles that are not ready are skipped without a frame and are checked again on
                // the next Update, because nothing was added for their tile.
                if (!ub.IsInitialized || !ub.PreparationEnded)
                    continue;

                // InitialPosition is the dictionary key, and OnBattlesObjectRemoved releases under
                // the same key.
                TileId attackerTileId = ub.InitialPosition;
                TileId defenderTileId = ub.DefenderPosition;

                // create or update
                if (!this.Contains(attackerTileId) && mapView.ContainsView(attackerTileId))
                {
                    // Only the attacker tile is tested with ContainsView, so the defender view may
                    // come back null; the null checks below cover that.
                    IGarrolorTileView attackerTileView = mapView.GetView(attackerTileId);
                    IGarrolorTileView defenderTileView = mapView.GetView(defenderTileId);
                    
                    // Unity's bool conversion of RootTransform is false for destroyed objects.
                    // Both tiles must be active in the hierarchy, otherwise no frame is made and
                    // the battle is tried again next frame.
                    if (attackerTileView != null && attackerTileView.RootTransform && attackerTileView.RootTransform.gameObject.activeInHierarchy &&
                        defenderTileView != null && defenderTileView.RootTransform && defenderTileView.RootTransform.gameObject.activeInHierarchy)
                    {
                        var uiFrame = gameUi.MapFrames.CreateAutoBattleUiFrame(ub, attackerTileView.RootTransform, defenderTileView.RootTransform);
                        // The Contains check above keeps Dictionary.Add in AddFrame from throwing
                        // on a duplicate key; AddFrame also calls UpdateFrame right away.
                        AddFrame(attackerTileId, uiFrame);
                    }            
                }
            }
        }

        //--------------------------------------------------------------------------------------------------------------------------------

        private void OnBattlesObjectRemoved(object sender, RemoteObjectEventArgs<UnitBattle> e)
        {
            ReleaseFrame(e.Object.InitialPosition);
        }

        //--------------------------------------------------------------------------------------------------------------------------------

        private void OnBattlesObjectChanged(object sender, RemoteObjectEventArgs<UnitBattle> e)
        {
            var tileId = e.Object.AttackerPosition;
            // A battle with no frame at its attacker position is ignored here; UpdateFrames
            // creates its frame later.
            if(Contains(tileId))
            {
                this[tileId].UpdateFrame();
            }
        }
    }
}
