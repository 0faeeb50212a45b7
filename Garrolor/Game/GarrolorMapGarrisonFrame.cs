using System;
using UnityEngine;

using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using Garrolor.Game.Resources;


namespace Garrolor.Game
{
    /// <summary>
    /// Отображение рамки гарнизона (для своих гарнизонов) и вопросика (для объекта со вражеским гарнизоном).
    /// Для своего гарнизона обновляет количество отрядов в нем.
    /// </summary>
    internal class GarrolorMapGarrisonFrame : GarrolorMapObject
    {
        /// <summary>
        /// Таймер.
        /// </summary>
        private float _timer;

        /// <summary>
        /// Ссылка на ресурс рамки (для ресурсного объектв отображения).
        /// </summary>
        private IGarrisonFrameResource _frame;

        /// <summary>
        /// Идентификатор объекта гарнизона.
        /// Хранит уникальный идентификатор строения гарнизона.
        /// </summary>
        private int _garrisonId;

        /// <summary>
        /// Хранит признак является ли гарнизон пользовательским.
        /// </summary>
        private bool _isUserGarrison;

        /// <summary>
        /// Хранит позицию гарнизона.
        /// </summary>
        private TileId _garrisonPosition;



        protected GarrolorMapGarrisonFrameCollection ParentCollection
        { get { return GetViewManager() as GarrolorMapGarrisonFrameCollection; } }

        protected override Vector3 GetUnityPosition(Vector2 tilePosition2d)
        {
            float yOffset = 0.4f;
            // The frame is drawn one tile unit lower on y and 0.4 above the tile.
            tilePosition2d.y -= 1.0f;
            Vector3 position2d = UnityTileHelpers.Tile2UnityPosition(tilePosition2d, yOffset);

            return position2d;
        }

        protected override void OnReset(object arg)
        {
            base.OnReset(arg);

            // ParseArgs runs first because SetupFrameText needs the garrison id. On a bad argument
            // it throws before any frame resource is created.
            ParseArgs(arg);

            // Инициализируем ресурс рамки.
            InitializeFrame();

            // Если гарнизон является пользовательским, отображаем количество отрядов в нем.
            if (_isUserGarrison)
                SetupFrameText();
        }

        /// <summary>
        /// Парсит переданные аргументы.
        /// Инициализирует класс информацией о гарнизоне.
        /// </summary>
        /// <param name="arg">Объект битвы.</param>
        private void ParseArgs(object arg)
        {
            // Only a TileInfo holding a garrison building is accepted. Anything else throws
            // ArgumentException.
            if (arg is TileInfo)
            {
                TileInfo mapTile = arg as TileInfo;
                // Проверяем что строение – это гарнизон.
                if (mapTile.BuildingType == TileBuildingId.Garrison)
                {
                    _garrisonId = mapTile.Building.Id;
                    _garrisonPosition = mapTile.Position;
                    // The garrison counts as the user's own only when the tile owner is the
                    // current player.
                    _isUserGarrison = (mapTile.UserId == GameInfo.Instance.Users.Player.Id);
                }
                else
                    throw new ArgumentException($"Garrison frame on {mapTile.BuildingType}");
            }
            else
            {
                throw new ArgumentException($"Expected {nameof(TileInfo)}", nameof(arg));
            }
        }

        protected override void OnFrameUpdate()
        {
            base.OnFrameUpdate();

            if (_frame != null)
            {
                // Camera.main must exist, or the next line throws.
                var camera = Camera.main;

                // Поворот на камеру
                transform.LookAt(transform.position + camera.transform.rotation * Vector3.forward, camera.transform.rotation * Vector3.up);


                // The text is refreshed at most about once a second. The timer resets to zero, so
                // the overshoot past 1.0 is dropped.
                _timer += Time.deltaTime;
                if (_timer > 1.0f)
                {
                    if (_isUserGarrison)
                        SetupFrameText();
                    else
                        UpdateEnemyFrameText();

                    _timer = 0.0f;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The frame is nulled so the next reset creates a new one and a repeated Dispose does
            // not dispose it twice.
            if (_frame != null)
            {
                _frame.Dispose();
                _frame = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Инициализирует ресурс рамки по умолчанию.
        /// </summary>
        private void InitializeFrame()
        {
            // The resource is created once and reused on later resets.
            if (_frame == null)
            {
                var gameResources = ParentCollection.GameResources;

                _frame = gameResources.GetResource<IGarrisonFrameResource>(gameResources.GetObjectTypeId(ObjectTypeId.GarrisonFrame));
                _frame.ParentTransform = transform;
                _frame.Position = Vector3.zero;
            }
        }

        /// <summary>
        /// Обновляет ресурс рамки, устанавливает текст с количеством отрядов в гарнизоне.
        /// Для чужого гарнизона отображает вопросительный знак.
        ///
        /// Метод следит за тем, можно ли увидеть количество отрядов в чужом гарнизоне.
        /// </summary>
        private void UpdateEnemyFrameText()
        {
            GameInfo gameInfo = GameInfo.Instance;

            // Checks all six neighbours. The first neighbour group with a scout, while both realm
            // upgrades are above zero, shows the real count and stops the loop.
            for (int i = 0; i < 6; i++)
            {
                TileId neighborId = _garrisonPosition.GetNeighborId(i);
                UnitGroup group = gameInfo.UnitManager.Groups.SelectOne(neighborId);    // Выбираем группу юнитов, альянса, пользователя
                                                                                        // Если в группе есть разведчик, развитие разведки и исследование на ур. 1,
                                                                                        // показываем текст с количеством юнитов в гарнизоне
                if (group != null && group.ContainsUnit(UnitTypeId.Scout) && 
                    gameInfo.Player.Realm.GetRealmUpgradeLevel(RealmUpgradeId.ScoutsTrainingLevel) > 0 &&
                    gameInfo.Player.Realm.GetRealmUpgradeLevel(RealmUpgradeId.Investigation) > 0)
                {
                    SetupFrameText();
                    return;
                }

                // "?" is written after every neighbour that fails the check, so it stays only if
                // none passes.
                _frame.Text = "?";
            }
        }

        /// <summary>
        /// Обновляет ресурс рамки, устанавливает текст с количеством отрядов в гарнизоне.
        /// Для отрисовки рамки используем шрифт цифр.
        /// </summary>
        private void SetupFrameText()
        {
            if (_frame != null)
            {
                int groupsCount = 0;    // Количество отрядов
                GameInfo gameInfo = GameInfo.Instance;

                // A garrison building that is in a battle shows a count of 0, which displays as
                // "-".
                if (!gameInfo.TaskManager.Battles.ContainsBuildingInBattle(_garrisonId))
                {
                    var groupsOnTile = gameInfo.UnitManager.Groups.Select(MapPosition); // Группы отрядов на текущей клетке
                    foreach (UnitGroup group in groupsOnTile)
                    {
                        // Only groups standing in the garrison add their Count.
                        if (group.IsInGarrison)
                            groupsCount += group.Count;
                    }
                }

                // The text fits three digits: 1000 or more shows "*", and 0 shows "-".
                if (groupsCount > 999)
                    _frame.Text = "*";
                else if (groupsCount < 1)
                    _frame.Text = "-";
                else
                    _frame.Text = groupsCount.ToString();
            }
        }
    } // GarrolorMapGarrisonFrame
} // Garrolor.Game
