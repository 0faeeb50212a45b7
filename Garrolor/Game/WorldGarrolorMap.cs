/*
 * World map view that creates WorldGarrolor tile views with the world UI and the resolved game
 * resources. A collection sync refreshes the whole view, while adding or removing a bonus chest
 * refreshes only that chest's tile view. Subscriptions made in Initialize are removed in
 * OnDestroy.
 */
namespace Garrolor.Game
{
    using PrineFen.Foundation;
    using UnityEngine;

    internal class WorldGarrolorMap : GarrolorMapView<IGarrolorWorldTileView>, IGarrolorWorldMapView
    {
        internal void Initialize(TileMap map, IWorldMapUi mapUi)
        {
            Initialize(map);
            _mapUi = mapUi;
            _gameResources = this.ResolveDependency<IGameResources>();
            // These handlers need Model, which the base Initialize(map) call above sets up.
            Model.CollectionSynced += OnMapChanged;
            Model.BonusChests.ObjectAdded += OnBonusChestAddedOrRemoved;
            Model.BonusChests.ObjectRemoved += OnBonusChestAddedOrRemoved;
        }

        protected override GameView CreateView(GameObject go)
        {
            var view = go.AddComponent<WorldGarrolor>();
            // Each tile view receives the resources and UI stored by Initialize.
            view.Initialize(_gameResources, _mapUi);
            return view;
        }

        private void OnDestroy()
        {
            Model.CollectionSynced -= OnMapChanged;
            Model.BonusChests.ObjectAdded -= OnBonusChestAddedOrRemoved;
            Model.BonusChests.ObjectRemoved -= OnBonusChestAddedOrRemoved;
        }

        private void OnMapChanged(object sender, System.EventArgs e)
        {
            UpdateView();
        }

        private void OnBonusChestAddedOrRemoved(object sender, RemoteObjectEventArgs<IBonusChest> e)
        {
            // No view exists for tiles outside the view, so the refresh is skipped there.
            GetView(e.Object.Position)?.UpdateView();
        }

        private IGameResources _gameResources;
        private IWorldMapUi _mapUi;
    }
}
