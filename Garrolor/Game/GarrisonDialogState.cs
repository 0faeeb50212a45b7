/*
 * Hosts the garrison dialog as a pushed state and submits the player's changes when it closes.
 * OnPush requires a TileInfo and an IGameCommands among its arguments. OnLevelLoaded initializes
 * the behaviour once and records the starting layout, which SaveGarrison later compares with the
 * final one. Only the difference is sent through MoveToGarrison, behind a wait box, and the state
 * exits afterwards whether or not anything was sent. Removing the building on this tile also
 * closes the dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Garrolor.Game.UnitManagement;
using Garrolor.Game.WorldManagement;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
	public class GarrisonDialogState : GarrolorState
	{
		private IGameCommands _gameCommands;
		protected GameInfo _gameInfo;
		private TileInfo _tile;
		protected GarrisonDialogBehaviour _stateBehaviour;
		
		private GarrisonData _startGarrisonData;

		
		public void SaveGarrison(GarrisonData garrisonData) {
			StartCoroutine(SaveGarrisonInternal(garrisonData));
		}

		public sealed override StatePresentationModeId PresentationMode {get {return StatePresentationModeId.Dialog;}}
		protected sealed override string GetLevelName() {return "GarrisonDialog";}
		
		protected override void OnPush(params object[] args) {
			base.OnPush(args);
			foreach (var arg in args) {
				if (arg is TileInfo) _tile = (TileInfo)arg;
				else if (arg is IGameCommands) {
                    _gameCommands = (IGameCommands) arg;
                }
			}
			// Argument order does not matter, and a later argument of the same type replaces an
			// earlier one.
			if (_gameCommands == null || _tile == null) {
				throw new Exception("TileInfo and IGameCommands_Buildings are expected as state arguments");
			} 
			_gameInfo = GameInfo.Instance;
		}

		protected override void OnPop()
		{
			base.OnPop();
			// Removes the handler added in OnLevelLoaded before the game info reference is
			// cleared.
			_gameInfo.Map.Buildings.ObjectRemoved -= OnBuildingRemoved;
			_tile = null;
			_stateBehaviour = null;
			_gameInfo = null;
			
		}

		protected override void OnLevelLoaded()
		{
			base.OnLevelLoaded();
			// Initialization and subscription happen only while no behaviour is set, so a repeated
			// level load does not subscribe twice.
			if (_stateBehaviour == null) {
				_stateBehaviour = ContentManager.GetComponent<GarrisonDialogBehaviour>();
				_stateBehaviour.Initialize(_gameInfo, _tile);
				_startGarrisonData = _stateBehaviour.GetActualGarrisonData();
				_gameInfo.Map.Buildings.ObjectRemoved += OnBuildingRemoved;
			}
		}

		private IEnumerator SaveGarrisonInternal(GarrisonData garrisonData) {
			// Nothing is sent when the layout is unchanged or when every array and unit set is
			// empty.
			if (!_startGarrisonData.Equals(garrisonData) && garrisonData.IsContainsSomeValue()) {
				var waitBox = AppTools.WaitBox();
				// Each part of the request holds what is in the final layout; for heroes, that
				// means ids absent from the starting layout. For example, army heroes {7, 9} at
				// close and {9} at open give {7}.
				var requestData = (garrisonData - _startGarrisonData);
				var command = _gameCommands.Units.MoveToGarrison(_tile, requestData.ArmyHero, requestData.ArmyUnits, requestData.GarrisonHero, requestData.GarrisonUnits);
				yield return command.WaitHandle;
				waitBox.Close();
			}
			Exit();
		}

        private void OnBuildingRemoved(object sender, RemoteObjectEventArgs<ITileBuilding> e) {
            if (_tile != null && (_tile.Position == e.Object.Position)) {
                Exit();
            }
        }
		
		public struct GarrisonData
		{
			public int[] ArmyHero;
			public int[] GarrisonHero;
			public UnitArray ArmyUnits;
			public UnitArray GarrisonUnits;

			public override bool Equals(object obj) {
				var data = (GarrisonData)obj;
				return IsArraysEqual(ArmyHero, data.ArmyHero)
                && IsArraysEqual(GarrisonHero, data.GarrisonHero)
                && ArmyUnits.Equals(data.ArmyUnits)
                && GarrisonUnits.Equals(data.GarrisonUnits);
			}

            public override int GetHashCode() {
                return base.GetHashCode();
            }

			public bool IsContainsSomeValue() {
				return ArmyHero.Length > 0 || ArmyUnits.Count > 0 || GarrisonHero.Length > 0 || GarrisonUnits.Count > 0;
			}

            /// <summary>
            /// Compares the arrays ignoring order by sorting both in place, so the arrays held by
            /// both GarrisonData values end up reordered.
            /// </summary>
            private static bool IsArraysEqual(int[] a, int[] b) {
				if (a.Length != b.Length)
					return false;

				Array.Sort(a);
				Array.Sort(b);
				
				for (int i = 0; i < a.Length; i++) {
					if (a[i] != b[i])
						return false;
				}

				return true;
			}
			
			/// <summary>
			/// Keeps the elements of a that appear nowhere in b, in their original order.
			/// </summary>
			private static int[] GetArraySubtraction(int[] a, int[] b) {
				var newList = new List<int>(a.Length);

				for (var i = 0; i < a.Length; i++) {
					var addResult = true;

					for (var j = 0; j < b.Length; j++) {
						if (a[i] == b[j]) {
							addResult = false;
							break;
						}
					}

					if (addResult)
						newList.Add(a[i]);
				}

				return newList.ToArray();
			}

			public static GarrisonData operator - (GarrisonData a, GarrisonData b) {
				return new GarrisonData {
					ArmyUnits = a.ArmyUnits - b.ArmyUnits,
					GarrisonUnits = a.GarrisonUnits - b.GarrisonUnits,
					ArmyHero = GetArraySubtraction(a.ArmyHero, b.ArmyHero),
					GarrisonHero = GetArraySubtraction(a.GarrisonHero, b.GarrisonHero),
				};
			}
		}
	}
}
