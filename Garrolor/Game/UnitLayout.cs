/*
 * Works out grid rectangles for one army's unit and hero groups. GetGroupsPlacedOnGrid rebuilds
 * everything from the battle state on each call: it makes one group per type that started with
 * units and files it into a line keyed by attack range. It then orders each line, drops emptied
 * groups and sizes them. Next it centres lines vertically, lays them out leftwards from a start x
 * and mirrors them for a right-side army. The lines stay in the instance for
 * TryGetRandomGroupFromFirstLine. UnitBattleWall holds a wall's rect and owner and takes its
 * health from synced state.
 */
using Garrolor;
using PrineFen.Foundation;
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Garrolor.Game {

    class UnitBattleGroupsLayout {

        /// <summary>
        /// Width of every group and the base of its height, in grid cells.
        /// </summary>
        private const int _minimumGroupGridSize = 2;
        private const float _spacing = 0.5f;
        /// <summary>
        /// Height in cells of the vertical band that each line is centred in and must fit.
        /// </summary>
        private const int _maximumLineHeight = 16;

        private GameInfo _gameInfo;
        private UnitBattleArmy _army;
        private UnitAutoBattle _unitAutoBattle;
        /// <summary>
        /// Lines keyed by attack range. SortedDictionary enumerates ranges in ascending order, so
        /// the lowest-range line is placed first, nearest the start x, and is also searched first
        /// for targets.
        /// </summary>
        private SortedDictionary<int, List<UnitBattleGroup>> _lines = new SortedDictionary<int, List<UnitBattleGroup>>();

        /// <summary>
        /// Current counts per type, indexed by the enum's int value and sized to the enum length.
        /// </summary>
        private int[] _units = new int[Utility.GetEnumLength(typeof(UnitTypeId))];
        private int[] _heroes = new int[Utility.GetEnumLength(typeof(HeroTypeId))];

        /// <summary>
        /// Next id to hand out per type; ResetState sets them back to zero.
        /// </summary>
        private int[] _unitGroupIds = new int[Utility.GetEnumLength(typeof(UnitTypeId))];
        private int[] _heroGroupIds = new int[Utility.GetEnumLength(typeof(HeroTypeId))];

        public UnitBattleGroupsLayout(GameInfo gameInfo, UnitAutoBattle unitAutoBattle, UnitBattleArmy army) {
            _army = army;
            _unitAutoBattle = unitAutoBattle;
            _gameInfo = gameInfo;
        }

        public UnitBattleGroup[] GetGroupsPlacedOnGrid() {
            var result = new List<UnitBattleGroup>();

            // Order matters. Empty groups go before heights are set, since a zero count would
            // reach Log. Heights are needed for vertical centring. Finally, x is computed for a
            // left-side army before PlaceLinesInRightSideIfNeeded mirrors it.
            ResetState();

            InitUnits();
            FillEmptyLines();
            SplitUnitsByLines();
            SortLinesByUnitType();
            RemoveEmptyGroups();
            CalculateGroupsHeight();
            PlaceLinesInCenterByHeight();
            PlaceLinesInHorizontal();
            PlaceLinesInRightSideIfNeeded();

            foreach (var line in _lines.Values) {
                result.AddRange(line);
            }
            
            return result.ToArray();
        }

        private void InitUnits() {
            var state = _unitAutoBattle.State;
            var armyState = _army.IsAttacker ? state.ArmyState : state.TargetArmyState;

            // Counts are copied index by index into the enum-sized buffers, so the state arrays
            // must not be longer than the enums. A null state or array leaves zeros.
            if (armyState != null) {
                if (armyState.Units != null) {
                    for (var i = 0; i < armyState.Units.Length; i++) {
                        _units[i] = armyState.Units[i];
                    }
                }
                if (armyState.Heroes != null) { 
                    for (var i = 0; i < armyState.Heroes.Length; i++) {
                        _heroes[i] = armyState.Heroes[i];
                    }
                }
            }
        }

        /// <summary>
        /// Scans lines in ascending range and picks uniformly among the groups of the first
        /// non-empty line; int Random.Range excludes the upper bound. Returns false and default
        /// when every line is empty.
        /// </summary>
        public bool TryGetRandomGroupFromFirstLine(out UnitBattleGroup result) {
            foreach (var listOfUnitBattleGroup in _lines.Values) {
                if (listOfUnitBattleGroup.Count > 0) {
                    var index = Random.Range(0, listOfUnitBattleGroup.Count);
                    result = listOfUnitBattleGroup[index];
                    return true;
                }
            }

            result = default;
            return false;
        }

        /// <summary>
        /// Ids count up from zero per hero or unit type within one layout pass.
        /// </summary>
        private UnitBattleGroup CreateGroup(UnitHeroTypeIdUnion unitType, int attackRange, int count, int initialCount, Rect position) {
            var groupId = 0;

            if (unitType.IsHeroType) {
                groupId = _heroGroupIds[(int) unitType.HeroType]++;
            }
            else {
                groupId = _unitGroupIds[(int) unitType.UnitType]++;
            }
            
            return new UnitBattleGroup(new UnitBattleGroupId(groupId, _army.IsAttacker, unitType.IsHeroType, unitType), unitType, _army.Level, attackRange, _army.UserId, count, initialCount, position, _army.IsLeftSideArmy);
        }

        static int UnitBattleGroupHeightComparer(UnitBattleGroup a, UnitBattleGroup b) {
            return a.Position.height.CompareTo(b.Position.height);
        }

        /// <summary>
        /// Unit groups come before hero groups; within each kind, groups are ordered by descending
        /// enum value.
        /// </summary>
        static int UnitBattleGroupTypeComparer(UnitBattleGroup a, UnitBattleGroup b) {
            var aType = a.UnitType;
            var bType = b.UnitType;

            if (aType.IsHeroType && bType.IsHeroType)
                return (int)bType.HeroType - (int)aType.HeroType;
            		
            if (!aType.IsHeroType && !bType.IsHeroType)
                return (int)bType.UnitType - (int)aType.UnitType;
            
            if (aType.IsHeroType && !bType.IsHeroType)
                return 1;
            
            if (!aType.IsHeroType && bType.IsHeroType)
                return -1;
            
            return 0;
        }

        /// <summary>
        /// Clears ids, counts and lines so repeated calls start from scratch instead of adding to
        /// the previous result.
        /// </summary>
        private void ResetState() {
            for (var i = 0; i < _unitGroupIds.Length; i++) {
                _unitGroupIds[i] = 0;
            }

            for (var i = 0; i < _heroGroupIds.Length; i++) {
                _heroGroupIds[i] = 0;
            }

            if (_units != null) {
                for (var i = 0; i < _units.Length; i++) {
                    _units[i] = 0;
                }
            }
          			
            if (_heroes != null) {
                for (var i = 0; i < _heroes.Length; i++) {
                    _heroes[i] = 0;
                }
            }

            _lines.Clear();
        }

        /// <summary>
        /// For the defender only, adds an empty line for the range of every unit and hero type
        /// whose initial count is above zero. This includes Lord and None, which SplitUnitsByLines
        /// never places.
        /// </summary>
        private void FillEmptyLines() {
            var rules = _gameInfo.Rules;
            var state = _unitAutoBattle.State;
            var armyState = _army.IsAttacker ? state.ArmyState : state.TargetArmyState;

            if (armyState != null && !_army.IsAttacker) {
                if (armyState.InitialUnits != null) {
                    for (var i = 0; i < armyState.InitialUnits.Length; i++) {
                        var unitTypeId = (UnitTypeId) i;
                        if (armyState.InitialUnits[i] > 0) {
                            var attackRange = rules.GetUnitStat(BattleStatId.Range, unitTypeId, 1);
                            if (!_lines.ContainsKey(attackRange))
                                _lines.Add(attackRange, new List<UnitBattleGroup>());
                        }
                    }
                }

                if (armyState.InitialHeroes != null) {
                    for (var i = 0; i < armyState.InitialHeroes.Length; i++) {
                        var heroTypeId = (HeroTypeId) i;
                        if (armyState.InitialHeroes[i] > 0) {
                            var attackRange = rules.GetHeroStat(BattleStatId.Range, heroTypeId, 1);
                            if (!_lines.ContainsKey(attackRange))
                                _lines.Add(attackRange, new List<UnitBattleGroup>());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Heroes are added before units. Each type that started with units becomes one group even
        /// if its current count is now zero, while Lord heroes and the None unit type are skipped.
        /// All groups start at an empty rect. The initial arrays are indexed up to the length of
        /// the count buffers, so they must be at least that long.
        /// </summary>
        private void SplitUnitsByLines() {
            var rules = _gameInfo.Rules;
            var state = _unitAutoBattle.State;
            var army = _army.IsAttacker ? state.ArmyState : state.TargetArmyState;
            var initialHeroes = army?.InitialHeroes;
            var initialUnits = army?.InitialUnits;
            var position = new Rect();

            if (_heroes != null) {
                if (initialHeroes != null) {
                    for (var i = 0; i < _heroes.Length; i++) {
                        var heroTypeId = (HeroTypeId) i;
                        var unitCount = _heroes[i];
                        var initialUnitCount = initialHeroes[i];

                        if (heroTypeId == HeroTypeId.Lord || initialUnitCount <= 0)
                            continue;

                        var attackRange = rules.GetHeroStat(BattleStatId.Range, heroTypeId, 1);
                        var type = new UnitHeroTypeIdUnion() {HeroType = heroTypeId};
                        var group = CreateGroup(type, attackRange, unitCount, initialUnitCount, position);

                        AddGroupToLine(attackRange, group);
                    }
                }
            }

            if (_units != null) {
                if (initialUnits != null) {
                    for (var i = 0; i < _units.Length; i++) {
                        var unitTypeId = (UnitTypeId) i;
                        var unitCount = _units[i];
                        var initialUnitCount = initialUnits[i];

                        if (unitTypeId == UnitTypeId.None || initialUnitCount <= 0)
                            continue;

                        var attackRange = rules.GetUnitStat(BattleStatId.Range, unitTypeId, 1);
                        var type = new UnitHeroTypeIdUnion() {UnitType = unitTypeId};
                        var group = CreateGroup(type, attackRange, unitCount, initialUnitCount, position);

                        AddGroupToLine(attackRange, group);
                    }
                }
            }
        }

        private void AddGroupToLine(int line, UnitBattleGroup group) {
            if (_lines.ContainsKey(line))
                _lines[line].Add(group);
            else
                _lines.Add(line, new List<UnitBattleGroup>() {group});
        }

        private void CalculateGroupsHeight() {
            foreach (var listOfUnitBattleGroup in _lines.Values) {
                for (var index = 0; index < listOfUnitBattleGroup.Count; index++) {
                    var group = listOfUnitBattleGroup[index];
                    var groupPosition = group.Position;

                    // Height is 2 plus the natural log of the count, rounded up: 1 gives 2 cells,
                    // 10 gives 2 + 3 = 5, and 100 gives 2 + 5 = 7. Width is always 2.
                    groupPosition.height = _minimumGroupGridSize + Mathf.CeilToInt(Mathf.Log(group.Count));
                    groupPosition.width = _minimumGroupGridSize;

                    group.Position = groupPosition;
                    listOfUnitBattleGroup[index] = group;
                }

                RemoveLineHeightExcess(listOfUnitBattleGroup);
            }
        }

        private void SortLinesByUnitType() {
            foreach (var lines in _lines) {
                SortLineByUnitType(lines.Value);
            }
        }

        /// <summary>
        /// Only groups with a count above zero are kept. A line whose groups are all gone stays as
        /// an empty list, and PlaceLinesInHorizontal still moves x past it by 2.5 cells.
        /// </summary>
        private void RemoveEmptyGroups() {
            foreach (var lines in _lines.Values) {
                var arr = new List<UnitBattleGroup>(lines);
                lines.Clear();
                
                for (var i = 0; i < arr.Count; i++) {
                    if (arr[i].Count > 0) {
                        lines.Add(arr[i]);
                    }
                }
            }
        }

        private void PlaceLinesInCenterByHeight() {
            var grid = _unitAutoBattle.Battlefield;
            var gridHeight = grid.GridRect.height;
            var gridCenter = grid.GridRect.center;

            foreach (var line in _lines.Values) {
                var y = (gridHeight - _maximumLineHeight) * 0.5f;
                var lineHeight = (line.Count - 1) * _spacing;

                foreach (var @group in line) {
                    lineHeight += @group.Position.height;
                }

                // The band starts half the spare grid height down, and the line's total height,
                // gaps included, is centred inside it. Example: grid height 20 puts the band at 2,
                // and groups of heights 5 and 3 total 8.5. The first group then sits at 2 + (16 -
                // 8.5) / 2 = 5.75 and the second at 5.75 + 5 + 0.5 = 11.25, ending at 14.25.
                y = y + (_maximumLineHeight - lineHeight) * 0.5f;
                
                for (var i = 0; i < line.Count; i++) {
                    var group = line[i];
                    var position = group.Position;

                    position.y = y;

                    group.Position = position;
                    line[i] = group;
                    
                    y += position.height + _spacing;
                }
            }
        }

        /// <summary>
        /// Each line's groups get their right edge 0.5 left of the current x. x then moves left by
        /// 0.5 plus the widest group in the line, at least 2. Starting from x = 30, the first line
        /// sits at 27.5 and the second at 25. The variable left tracks the smallest x.
        /// </summary>
        private void PlaceLinesInHorizontal() {
            var hasStarted = _unitAutoBattle.IsStarted;
            var x = GetStartXPositionForArmy();
            var left = float.MaxValue;

            foreach (var line in _lines.Values) {
                float width = _minimumGroupGridSize;

                for (var index = 0; index < line.Count; index++) {
                    var group = line[index];
                    var position = group.Position;
                    var groupWidth = position.width;

                    position.x = x - _spacing - groupWidth;

                    if (position.x < left)
                        left = position.x;

                    if (groupWidth > width)
                        width = groupWidth;

                    group.Position = position;
                    line[index] = group;
                }

                x = x - (_spacing + width);
            }

            // Before the battle starts, everything shifts so the leftmost group is at 0, then
            // further right past the army's living tile building plus 0.5. Example: lines at 27.5
            // and 25 become 2.5 and 0. A building at x 1 with width 3 adds 4.5, giving 7 and 4.5.
            if (!hasStarted) {
                foreach (var line in _lines.Values) {
                    for (int i = 0; i < line.Count; i++) {
                        var unitGroup = line[i];
                        var position = unitGroup.Position;

                        position.x = position.x - left;
                        if (_army.TileBuilding.IsAlive) {
                            var battlefield = _unitAutoBattle.Battlefield;
                            
                            var tilePositionX = _army.TileBuilding.Position.x;
                            // For a right-side army, the building's x is first mirrored across the
                            // grid width, so the offset is measured as if that army were on the
                            // left.
                            if (!_army.IsLeftSideArmy) {
                                tilePositionX = battlefield.GridRect.width - tilePositionX - _army.TileBuilding.Position.width;
                            }
                            
                            position.x = position.x + (_army.TileBuilding.Position.width + _spacing + tilePositionX);
                        }
                        

                        unitGroup.Position = position;
                        line[i] = unitGroup;
                    }
                }
            }
        }
        
        private void PlaceLinesInRightSideIfNeeded() {
            if (_army.IsLeftSideArmy)
                return;

            var grid = _unitAutoBattle.Battlefield;
            foreach (var line in _lines.Values) {
                for (var index = 0; index < line.Count; index++) {
                    var group = line[index];
                    var position = group.Position;

                    // Mirrors x across the grid width: with grid width 40, a group at x 7 with
                    // width 2 moves to 31.
                    position.x = grid.GridRect.width - position.x - position.width;

                    group.Position = position;
                    line[index] = group;
                }
            }
        }

        private void SortLineByUnitType(List<UnitBattleGroup> line) {
            var unsortedLine = new List<UnitBattleGroup>(line);
            var i = 0;

            unsortedLine.Sort(UnitBattleGroupTypeComparer);

            for (var j = 0; j < unsortedLine.Count; j++) {
                var u = unsortedLine[j];
                // Sorted groups are dealt alternately to the front and back of the line, so sorted
                // A, B, C, D, E becomes A, C, E, D, B, with the last in sort order in the middle.
                if ((j & 1) == 0) {
                    line[i] = u;
                }
                else {
                    line[line.Count - i - 1] = u;
                    i++;
                }
            }
        }

        private float GetStartXPositionForArmy() {
            var grid = _unitAutoBattle.Battlefield;
            var wall = _unitAutoBattle.Wall;
            var defenderArmy = _unitAutoBattle.DefenderArmy;
            // Defaults to 0.5 past the grid's right edge.
            var x = grid.GridRect.width + _spacing;

            // A standing wall, or any defender, starts 0.5 left of the wall's x.
            if (wall.IsAlive || !_army.IsAttacker) {
                x = wall.Position.x - _spacing;
            }
            else if (_army.IsAttacker && defenderArmy.Count > 0) {
                var distance = float.MaxValue;
                var groupPosition = new UnitBattleGroup();

                foreach (var @group in defenderArmy) {
                    var d = Mathf.Abs(wall.Position.center.x - @group.Position.x);

                    if (d < distance) {
                        distance = d;
                        groupPosition = group;
                    }
                }

                x = groupPosition.Position.x;
                
                // A left-side defender's position is mirrored with the same formula that
                // PlaceLinesInRightSideIfNeeded applies to this army.
                if (defenderArmy.IsLeftSideArmy) {
                    x = grid.GridRect.width - x - groupPosition.Position.width;
                }
            }
            else if (_army.IsAttacker) {
                if (defenderArmy.TileBuilding.IsAlive) {
                    x = defenderArmy.TileBuilding.Position.x - _spacing;
                    if (defenderArmy.IsLeftSideArmy) {
                        x = grid.GridRect.width - x - defenderArmy.TileBuilding.Position.width;
                    }
                }
            }

            return x;
        }

        private void RemoveLineHeightExcess(List<UnitBattleGroup> line) {
            var lineMaxHeight = _maximumLineHeight - (line.Count - 1) * _spacing;
            var lineHeight = 0f;
            float idealGroupHeight;
            int linesRemain;
            List<UnitBattleGroup> excesses;

            foreach (var @group in line) {
                lineHeight += Mathf.RoundToInt(group.Position.height);
            }

            if (lineHeight <= lineMaxHeight)
                return;

            // Caps heights so the line and its 0.5 gaps fit the band. Walking in order, each group
            // taller than the current fair share is cut to it, and the slack of shorter groups
            // raises the share for the rest. Example: 7, 7 and 2 exceed the limit of 15 with a
            // share of 5, and become 5, 5 and 2.
            idealGroupHeight = lineMaxHeight / line.Count;
            linesRemain = line.Count;
            excesses = new List<UnitBattleGroup>(line);

            for (var i = 0; i < excesses.Count; i++) {
                var group = excesses[i];
                var position = group.Position;
                var groupHeight = position.height;

                if (groupHeight < idealGroupHeight) {
                    lineMaxHeight -= groupHeight;
                }
                else if (groupHeight > idealGroupHeight) {
                    position.height = idealGroupHeight;
                    lineMaxHeight -= idealGroupHeight;

                    group.Position = position;
                    excesses[i] = group;
                }

                linesRemain--;
                idealGroupHeight = lineMaxHeight / linesRemain;
            }

            // Writes the capped copies back into the line by matching Id.
            for (var i = 0; i < excesses.Count; i++) {
                for (var j = 0; j < line.Count; j++) {
                    if (excesses[i].Id == line[j].Id) {
                        line[j] = excesses[i];
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Keeps a wall's rect and owner from construction. Health starts at zero, so IsAlive stays
    /// false until Sync copies a positive health from the state.
    /// </summary>
    internal class UnitBattleWall {
        private int _userId;
        private Rect _position;
        private int _health;

        public int UserId { get { return _userId; } }
        public Rect Position { get { return _position; } }
        public bool IsAlive { get { return _health > 0; } }
        public int Health { get { return _health; } }

        public UnitBattleWall(Rect position, int userId) {
            _position = position;
            _userId = userId;
        }

        public void Sync(BattleWallState wallState) {
            _health = wallState.Health;
        }
    }    
}
