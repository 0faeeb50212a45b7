/*
 * Lets the player move units and heroes between the army standing on a tile and the garrison of
 * the building there, then hands the result to the parent state for saving. Initialize fills two
 * sorted dictionaries, _armyUnits and _garrisonUnits, from the unit groups on the tile; for
 * ordinary units the value is a count, and for heroes it is the hero's id. Clicks and slider
 * confirmations change only these dictionaries and then call UpdateView, which rebuilds both cell
 * lists and reuses existing cells by unit id. On close the dictionaries are converted to
 * GarrisonData and passed to SaveGarrison.
 */
using System.Collections.Generic;
using System.Linq;
using Garrolor.Game.TaskManagement;
using Garrolor.Game.UnitManagement;
using Garrolor.Game.WorldManagement;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	public partial class GarrisonDialogBehaviour : GarrolorBehaviour<GarrisonDialogState>
	{
		/* start Unity editor region */
		
		const int _elementsOnScreen = 6;
		
		[Header("Localization")] 
		[SerializeField]
		private Text _headerText;
		[SerializeField]
		private Text _armyHeaderText;
		[SerializeField]
		private Text _garrisonHeaderText;
		[SerializeField]
		private Text _descritionHeaderText;
		[SerializeField]
		private Text _moveDialogHeaderText;
		[SerializeField]
		private Text _moveDialogButtonText;
		[SerializeField]
		private Text _moveDialogCloseButtonText;
		[SerializeField][Header("Data")]
		private RectTransform _armyContentRoot;
		[SerializeField]
		private Transform _garrisonContentRoot;
		[SerializeField]
		private GarrisonContentBehaviour _prefab;
		[SerializeField]
		private GameObject _descriptionPrefab;
		[SerializeField][Header("Content")]
		private GameObject _sliderContentGo;
		[SerializeField]
		private SlideFrameControlBehaviour _sliderBh;
		
		/* end Unity editor region */


		private IGameResources _gameResources;
		private IUserRealmInfo _realm;
		private ITileBuilding _building;

		private bool _isGarrisonLocked;

		/// <summary>
		/// Both dictionaries are keyed with CombatUnitId.Comparer, so their enumeration order, and
		/// with it the order of cells on screen, follows that comparer.
		/// </summary>
		private readonly SortedDictionary<CombatUnitId, int> _armyUnits = new SortedDictionary<CombatUnitId, int>(CombatUnitId.Comparer);
		private readonly SortedDictionary<CombatUnitId, int> _garrisonUnits = new SortedDictionary<CombatUnitId, int>(CombatUnitId.Comparer);
		
		/// <summary>
		/// Holds the cells kept from the previous draw, keyed by unit id; it is shared by both
		/// lists and cleared at the start of each UpdateCollection call.
		/// </summary>
		private readonly SortedList<CombatUnitId, GarrisonContentBehaviour> _tempSortedCollection = new SortedList<CombatUnitId, GarrisonContentBehaviour>(CombatUnitId.Comparer);

		/// <summary>
		/// Set to false in FillViewModel when any group on the tile belongs to another user;
		/// MoveUnitsClicked then ignores every move.
		/// </summary>
		private bool _isUserGarrison = true;

		/// <summary>
		/// Returns null for an empty cell; a unit's icon depends on that unit type's level in the
		/// player's realm.
		/// </summary>
		public Sprite GetIcon(CombatUnitId typeId) {
			if (typeId.IsUndefined) return null;
			if (typeId.IsHero) return _gameResources.GetHeroIcon(typeId.HeroTypeId);
			return _gameResources.GetUnitIcon(typeId.UnitTypeId, _realm.GetUnitTypeLevel(typeId.UnitTypeId));
		}

		public void Initialize(GameInfo gameInfo, TileInfo tile) {
			_headerText.text = "garrison_dialog.header".Localized();
			_armyHeaderText.text = "garrison_dialog.army_header".Localized();
			_garrisonHeaderText.text = "garrison_dialog.defence_header".Localized();
			_descritionHeaderText.text = "garrison_dialog.text".Localized();
			_moveDialogHeaderText.text = "garrison_dialog.unit_move_header".Localized();
			_moveDialogButtonText.text = "buttons.ok".Localized().ToUpper();
			_moveDialogCloseButtonText.text = "buttons.cancel".Localized().ToUpper();

			
			_gameResources = ParentState.GameResources;
			_realm = gameInfo.Player.Realm;
			_building = tile.Building;
			// While the building is in a battle, garrison cells that hold a unit are drawn locked.
			_isGarrisonLocked = gameInfo.TaskManager.Battles.ContainsBuildingInBattle(_building.Id);

			FillViewModel(gameInfo.UnitManager, tile);
			UpdateView();
		}


		#region UnityEvent handlers

		public void OnItemClicked(GarrisonContentBehaviour contentBehaviour) {
			var combatUnitId = contentBehaviour.CombatUnitId;
			var destoyableHeroInGarrison = false;
			// A hero clicked while the garrison already holds a hero skips the capacity check
			// below, since MoveUnitsClicked may send the garrison's hero back in exchange.
			if (combatUnitId.IsHero) {
				foreach (var keyVal in _garrisonUnits) {
					if (!keyVal.Key.IsHero) continue;
					destoyableHeroInGarrison = true;
					break;
				}
			}

			// A move is refused only from army to garrison, when the garrison already fills the
			// building's capacity and has no entry of this type. Example: with capacity 4 and four
			// entries, clicking a new unit type shows the message.
			if (!contentBehaviour.IsGarrison && !destoyableHeroInGarrison && _garrisonUnits.Count >= GetAvaliableGarrisonPositions() && !_garrisonUnits.ContainsKey(combatUnitId)) {
				ResolveDependency<IAppTools>().MessageBox("garrison_dialog.cant_move_text".Localized(), "garrison_dialog.header".Localized(), PopupMessageTypeId.OK);
			}
			else {
				MoveUnitsClicked(combatUnitId, !contentBehaviour.IsGarrison);
				UpdateView();
			}
		}

        public void OnConfirmTransmition(CombatUnitId typeId, int count, bool toGarrison) {
            // A count of 0 or less changes nothing and does not redraw.
            if (count > 0) {
                if (toGarrison) {
                    MoveUnits(_armyUnits, _garrisonUnits, typeId, count);
                } else {
                    MoveUnits(_garrisonUnits, _armyUnits, typeId, count);
                }
                UpdateView();
            }
        }

		#endregion

		/// <summary>
		/// The parent state compares this data with the layout captured when the dialog opened, and
		/// exits once saving is done.
		/// </summary>
		public override void OnClose() {
		    var actualGarrisonData = GetActualGarrisonData();
			ParentState.SaveGarrison(actualGarrisonData);
		}

		public GarrisonDialogState.GarrisonData GetActualGarrisonData() {
            var actualGarrisonData = new GarrisonDialogState.GarrisonData();
			
            // GetSaveData fills each side's hero array and UnitArray from the matching dictionary.
            GetSaveData(_garrisonUnits, out actualGarrisonData.GarrisonHero, out actualGarrisonData.GarrisonUnits);
            GetSaveData(_armyUnits, out actualGarrisonData.ArmyHero, out actualGarrisonData.ArmyUnits);

            return actualGarrisonData;
		}

		[Tutorial]
		public GarrisonContentBehaviour GetFirstUnitInArmy()
		{
			// After UpdateView, the child at index 0 is the first army cell in comparer order, or
			// an empty cell when the army has no units.
			return _armyContentRoot.GetChild(0).GetComponent<GarrisonContentBehaviour>();
		}

		private void FillViewModel(UnitManager unitManager, TileInfo tile) {
			var playerId = GameInfo.Instance.Player.Id;

			_armyUnits.Clear();
			_garrisonUnits.Clear();

			// Groups with an assigned task are left out. Of the rest, garrisoned groups go to the
			// garrison, idle groups go to the army, and any other group is ignored; heroes are
			// stored with their id as the value.
			foreach (var group in unitManager.Groups.Select(tile.Position)) {
				if (!group.IsTaskAssigned) {
					var hero = group.Hero;
					var isGarrison = group.IsInGarrison;
					var isArmy = group.IsIdle;

					if (hero != null) {
						var heroId = new CombatUnitId(hero.Type);

						if (isGarrison) {
						    AddElement(_garrisonUnits, heroId, hero.Id);
						} else if (isArmy) {
						    AddElement(_armyUnits, heroId, hero.Id);
						}
					}

					foreach (var unitType in group.UnitTypes) {
	                    var unitId = new CombatUnitId(unitType);
						var count = group.GetUnitCount(unitType);

						if (isGarrison) {
						    AddElement(_garrisonUnits, unitId, count);
						} else if (isArmy) {
						    AddElement(_armyUnits, unitId, count);
						}
					}
				}

				// The owner check runs for every group on the tile, including those skipped above.
				if (group.UserId != playerId)
					_isUserGarrison = false;
			}

			if (!_isUserGarrison)
				_descriptionPrefab.SetActive(false);
		}

        private void AddElement(IDictionary<CombatUnitId, int> collection, CombatUnitId combatUnitId, int count) {
            // Adds to an existing entry, so groups with the same unit type merge into one cell;
            // for example, 3 and 2 archers give 5.
            if (collection.ContainsKey(combatUnitId)) {
                collection[combatUnitId] += count;
            } else {
                collection.Add(combatUnitId, count);
            }
        }

		private void UpdateView()
		{
			UpdateCollection(_armyContentRoot, _armyUnits);
			// Only the garrison passes a capacity, which limits its open cells and marks the rest
			// locked.
			UpdateCollection(_garrisonContentRoot, _garrisonUnits, GetAvaliableGarrisonPositions(), true);
		}

		private void UpdateCollection(Transform rootTransform, SortedDictionary<CombatUnitId, int> collection, int availableCells = -1,
			bool isGarrison = false)
		{
			_tempSortedCollection.Clear();
			PrepareCollection(rootTransform, collection);
			FillContent(rootTransform, collection, availableCells, isGarrison);
		}

		private void PrepareCollection(Transform rootTransform, SortedDictionary<CombatUnitId, int> collection)
		{
			// Cells whose unit is still present are kept for reuse. Empty cells and cells of units
			// that have left are destroyed, so every empty cell is created anew on each draw.
			var prefabList = rootTransform.GetComponentsInChildren<GarrisonContentBehaviour>();
			
			foreach (var prefab in prefabList) {
				if (!prefab.CombatUnitId.IsUndefined && collection.ContainsKey(prefab.CombatUnitId)) {
					_tempSortedCollection.Add(prefab.CombatUnitId, prefab);
				} else {
					Destroy(prefab.gameObject);
				}
			}
		}
		
		private void FillContent(Transform rootTransform, SortedDictionary<CombatUnitId, int> collection, int availableCells, bool isGarrison)
		{
			// -1 means no capacity limit, so the army gets as many open cells as it has entries.
			availableCells = (availableCells == -1)
				? collection.Count
				: availableCells;

			var enumerator = collection.GetEnumerator();
			var itemsExist = enumerator.MoveNext();

			// At least _elementsOnScreen cells are drawn, padded with undefined ids. Example: a
			// garrison with capacity 4 and 2 entries draws 2 filled cells, 2 empty open cells (i =
			// 2, 3) and 2 locked cells (i = 4, 5).
			for (var i = 0; i < Mathf.Max(availableCells, _elementsOnScreen); i++) {
				var key = new CombatUnitId();
				var value = 0;

				if (itemsExist) {
					var current = enumerator.Current;
					key = current.Key;
					// Heroes always show a count of 1, because their stored value is an id.
					value = key.IsHero ? 1 : current.Value;
					itemsExist = enumerator.MoveNext();
				}
				var closed = isGarrison && i >= availableCells;
				// The index i is 0-based, so i + 1 is the capacity needed to open the cell; for
				// example, the fifth cell (i = 4) needs capacity 5.
				var openAtLevel = closed
								? FindMinLevelOpened(i + 1)
								: 0;
				var isGarrisonLocked = isGarrison && !key.IsUndefined && _isGarrisonLocked;
				var locked = closed || isGarrisonLocked;

				var content = GetOrCreatePrefab(rootTransform, key, isGarrison, locked, openAtLevel);

				content.gameObject.SetActive(true);
				content.Count = value;
				// Sibling order is reset to match the dictionary order, since reused cells keep
				// their old position.
				content.gameObject.transform.SetSiblingIndex(i);
			}
		}
		

		private GarrisonContentBehaviour GetOrCreatePrefab(Transform rootTransform, CombatUnitId combatUnitId, bool isGarrison, bool isLocked, int openAtLevel)
		{
			GarrisonContentBehaviour prefab;
			// A reused cell is reinitialized with the new lock and level data. A new cell is
			// parented without keeping its world position, so it lays out inside the root.
			if (_tempSortedCollection.ContainsKey(combatUnitId)) {
				prefab = _tempSortedCollection[combatUnitId];
			} else {
				prefab = Instantiate(_prefab);
				prefab.transform.SetParent(rootTransform, false);
			}
			prefab.Initialize(combatUnitId, isGarrison, isLocked, openAtLevel);
			
			var tooltip = prefab.GetComponent<TooltipController>();
			if (tooltip != null) {
				if (combatUnitId.IsUndefined) {
					tooltip.LocalizeTextId = isLocked
						? "tooltips.garrison_dialog.locked_cell".Localized()
						: "tooltips.garrison_dialog.empty_cell".Localized();
				} else {
					tooltip.LocalizeTextId = isGarrison
						? "tooltips.garrison_dialog.garrison_cell".Localized()
						: "tooltips.garrison_dialog.army_cell".Localized();
				}
			}

			return prefab;
		}

		private int FindMinLevelOpened(int cellIndex)
		{
			var gameRules = GameInfo.Instance.Rules;
			var typeId = _building.Type;

			// Searches upward from the next building level for the first level whose capacity
			// covers the cell. Example: at level 2, with capacity 4 at level 3 and 6 at level 4,
			// cell 5 returns 4. If no level reaches the cell, the maximum level is returned.
			for (var level = _building.Level + 1; level <= GameConstants.MaxBuildingLevel; level++) {
				if (gameRules.GetBuildingUnitCapacity(typeId,level) >= cellIndex)
					return level;
			}

			return GameConstants.MaxBuildingLevel;
		}
		
		private void MoveUnitsClicked(CombatUnitId typeId, bool toGarrison) {
			if (!_isUserGarrison)
				return;
			
			var fromUnits = (toGarrison) ? _armyUnits : _garrisonUnits;
			var toUnits = (toGarrison) ? _garrisonUnits : _armyUnits;

			var count = (typeId.IsHero) ? 1 : fromUnits[typeId];
			
			// A hero or a single unit moves at once; more than one ordinary unit of a type opens
			// the slider instead.
			if (count <= 1) {
				// When the same hero type is on both sides, the stored hero ids are swapped
				// instead of merged.
				if (typeId.IsHero && toUnits.ContainsKey(typeId)) {
					var heroId = toUnits[typeId];
					toUnits[typeId] = fromUnits[typeId];
					fromUnits[typeId] = heroId;
					return;
				}
				// Only the target's first entry in comparer order is checked; if it is a hero, it
				// goes back to the source before the move.
				if (typeId.IsHero && toUnits.Count > 0) {
					var firstToUnit = toUnits.First();
					if (firstToUnit.Key.IsHero)
						MoveUnits(toUnits, fromUnits, firstToUnit.Key, 1);
				}
				MoveUnits(fromUnits, toUnits, typeId, 1);
			} else {
				// The slider's confirmation arrives in OnConfirmTransmition.
				_sliderBh.Initialize(typeId, count, toGarrison);
				_sliderContentGo.SetActive(true);
			}
		}
		
		private void MoveUnits(SortedDictionary<CombatUnitId, int> from, SortedDictionary<CombatUnitId, int> to, CombatUnitId typeId, int count = 1) {
			// Moves one at a time. A hero entry moves whole, carrying its id, and a unit entry is
			// removed when its count reaches 0. Example: moving 3 of 5 archers leaves 2 in the
			// source and adds 3 to the target.
			for (var i = count; i > 0; i--) {
				if (typeId.IsHero) {
					AddElement(to, typeId, from[typeId]);
					from.Remove(typeId);
				} else {
					AddElement(to, typeId, 1);
					from[typeId]--;
					if (from[typeId] == 0) {
						from.Remove(typeId);
					}
				}
			}
		}
		private int GetAvaliableGarrisonPositions()
		{
			var gameRules = GameInfo.Instance.Rules;
			// The capacity at the building's current level is the number of open garrison cells.
			return gameRules.GetBuildingUnitCapacity(_building.Type, _building.Level);
		}
	}
}
