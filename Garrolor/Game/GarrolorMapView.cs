/*
 * Base for a map drawn from pooled tile views, each keyed by the hash code of its TileId.
 * UpdateView(camera) casts the four viewport corner rays onto the map plane and turns the points
 * into a tile rectangle. It then optionally releases views outside that rectangle and adds or
 * updates a view for every tile in it, including ridge pivot tiles. Offset moves the map transform
 * but clamps it to bounds that Initialize computes once from the tile map's maximal rectangle.
 * Selection state, the Changed, ViewAdded and ViewRemoved events, and the OnViewRectChanged hook
 * follow from these steps.
 */
using System;
using UnityEngine;

using PrineFen.Foundation;
using PrineFen.Foundation.Unity;


namespace Garrolor.Game
{
    /// <summary>
    /// Представляет карту сражения, представленную слоями GameObject.
    /// </summary>
    internal abstract class GarrolorMapView : GameViewManager, ITileMapView
    {
        #region Constants

        /// <summary>
        /// Holds the map-plane points of the four viewport corners. CalcVisibleRect fills them in
        /// bottom-left, top-left, top-right, bottom-right order, and VisibleRect exposes them. The
        /// same array is reused on each update.
        /// </summary>
        private Vector3[] _visibleRect = new Vector3[4];

        #endregion // Constants

        #region Fields

        /// <summary>
        /// Объекты, находящиеся на карте.
        /// </summary>
        [SerializeField, ReadOnlyField]
        private Transform _objectsRoot;

        /// <summary>
        /// Модель карты.
        /// </summary>
        private TileMap _tileMap;

        /// <summary>
        /// Идентификатор выбранного тайла.
        /// </summary>
        private TileId _selectedTileId = TileId.Invalid;

        /// <summary>
        /// Граничные значения (в Unity-координатах) возможного смещения карты.
        /// </summary>
        private Vector2 _maxVector, _minVector;

        /// <summary>
        /// Видимая прямоугольная область, заданная в тайлах.
        /// </summary>
        private TileIdRect _visibleTileRect;

        /// <summary>
        /// Backing delegates for the Changed, ViewAdded and ViewRemoved events. Dispose clears all
        /// three.
        /// </summary>
        private EventHandler _mapChanged;
        private EventHandler<GameViewEventArgs<ITileView>> _viewAdded;
        private EventHandler<GameViewEventArgs<ITileView>> _viewRemoved;

        #endregion // Fields



        #region Properties

        /// <summary>
        /// Идентификатор выбранного тайла.
        /// </summary>
        public TileId SelectedTileId
        { get { return _selectedTileId; } }

        #endregion // Properties



        #region Methods

        /// <summary>
        /// Инициализирует объект.
        /// </summary>
        /// <param name="map">Модель карты.</param>
        protected void Initialize(TileMap map)
        {
            // The base initialization runs first, and the tile map must be stored before
            // CalculateWorldBorders reads it.
            Initialize();

            _tileMap = map;
            // Objects get their own child transform, separate from the tile views root, and
            // ObjectsTransform exposes it.
            _objectsRoot = new GameObject("Objects").transform;
            _objectsRoot.SetParent(transform, false);

            CalculateWorldBorders();
        }

        /// <summary>
        /// Возвращает отображение для тайла с указанным идентификатором.
        /// </summary>
        /// <param name="tileId"></param>
        /// <returns></returns>
        internal new ITileView GetView(TileId tileId)
        {
            // Views are looked up by TileId hash code, the same key used when they are added.
            GameView view;
            if (TryGetView(tileId.GetHashCode(), out view))
                return view as ITileView;
            return null;
        }

        /// <summary>
        /// Вызывается при изменении видимой области карты.
        /// </summary>
        /// <param name="visibleRect">Видимая прямоугольная область, заданная в тайлах.</param>
        protected virtual void OnViewRectChanged(TileIdRect visibleRect)
        { }

        protected override bool UpdateViews()
        {
            foreach (var view in GetViews())
            {
                view.UpdateView();
            }

            return false; // views are not static.
        }

        protected override bool IsViewVisible(GameView view)
        {
            // A view counts as visible only while its model position lies in the tile rectangle
            // from the last camera update.
            return _visibleTileRect.Contains((view as ITileView).Model.Position);
        }

        protected override GameObject CreateViewGameObject()
        {
            // New tile views go on the Tile layer, which is the layer the generic Raycast tests.
            return new GameObject(string.Empty) { layer = LayerMask.NameToLayer("Tile") };
        }

        protected override Transform CreateViewsRoot()
        {
            var root = new GameObject("Tiles").transform;
            root.SetParent(transform, false);
            return root;
        }

        protected override Transform CreateViewsPool()
        {
            var pool = new GameObject("TilesPool").transform;
            pool.SetParent(transform, false);
            return pool;
        }

        protected override void OnChanged()
        { _mapChanged?.Invoke(this, EventArgs.Empty); }

        protected override void OnViewAdded(GameView view)
        { _viewAdded?.Invoke(this, new GameViewEventArgs<ITileView>(view as ITileView)); }

        protected override void OnViewRemoved(GameView view)
        { _viewRemoved?.Invoke(this, new GameViewEventArgs<ITileView>(view as ITileView)); }

        #endregion


        #region ITileMapView

        public Transform RootTransform
        { get { return transform; } }

        public Transform ObjectsTransform
        { get { return _objectsRoot; } }

        /// <summary>
        /// This is the horizontal plane through the map's current position, and CalcVisibleRect
        /// builds the same plane.
        /// </summary>
        public Plane MapPlane
        { get { return new Plane(Vector3.up, transform.position); } }

        public Vector2 Offset
        {
            get
            {
                // Offset is the map transform's local x and z, and y is left out.
                var position = transform.localPosition;
                return new Vector2(position.x, position.z);
            }

            set
            {
                var center = Vector2.zero;
                TileHelpers.GetTilePosition2d(_tileMap.PivotTileId, _tileMap.PivotTileId, out center.x, out center.y);

                // Each axis is clamped on its own. With _maxVector.x = 5, setting x = 7 stores 5.
                if (value.x > _maxVector.x) value.x = _maxVector.x;
                if (value.y > _maxVector.y) value.y = _maxVector.y;
                if (value.x < _minVector.x) value.x = _minVector.x;
                if (value.y < _minVector.y) value.y = _minVector.y;

                var pos = transform.localPosition;
                transform.localPosition = new Vector3(value.x, pos.y, value.y);
            }
        }

        public Vector3[] VisibleRect
        { get { return _visibleRect; } }

        public TileIdRect VisibleTileRect
        { get { return _visibleTileRect; } }

        public int ViewCount
        { get { return GetViewsCount(); } }

        public bool ContainsView(TileId tileId)
        { 
            return ContainsView(tileId.GetHashCode()); 
        }

        public void UpdateView(Camera mapCamera, bool releaseInvisibleTiles = true)
        {
            // The null check comes before the active check, so a null camera throws even for a
            // hidden map.
            if (mapCamera == null)
                throw new ArgumentNullException(nameof(mapCamera));

            // A disabled or inactive map releases all its views instead of updating them, and
            // raises no Changed event.
            if (enabled && gameObject.activeInHierarchy)
            {
                UpdateViews(mapCamera, releaseInvisibleTiles);
                OnChanged();
            }
            else
                ReleaseAllViews();
        }

        #endregion // ITileMapView

        #region ITileMapView<T> implementation

        public event EventHandler Changed
        {
            add { _mapChanged += value; }
            remove { _mapChanged -= value; }
        }

        public event EventHandler<GameViewEventArgs<ITileView>> ViewAdded
        {
            add { _viewAdded += value; }
            remove { _viewAdded -= value; }
        }

        public event EventHandler<GameViewEventArgs<ITileView>> ViewRemoved
        {
            add { _viewRemoved += value; }
            remove { _viewRemoved -= value; }
        }

        public TileMap Model
        { get { return _tileMap; } }

        protected override void Dispose(bool disposing)
        {
            _mapChanged = null;
            _viewAdded = null;
            _viewRemoved = null;

            base.Dispose(disposing); 
        }
        #endregion // ITileMapView<T> implementation

        #region Методы

        /// <summary>
        /// Обновляет представления.
        /// </summary>
        /// <param name="mapCamera">Камера, смотрящая на карту.</param>
        /// <param name="releaseInvisibleTiles"></param>
        private void UpdateViews(Camera mapCamera, bool releaseInvisibleTiles)
        {
            // The rectangle is stored before any release, because IsViewVisible reads it.
            _visibleTileRect = GetTilesInView(mapCamera);
            if (releaseInvisibleTiles)
                ReleaseInvisibleViews();

            // Every tile in the rectangle is added or updated, including views kept from the
            // previous update.
            foreach (var tileId in _visibleTileRect)
            {
                AddOrUpdateView(tileId);
            }

            OnViewRectChanged(_visibleTileRect);
        }

        private ITileView AddOrUpdateView(TileId tileId)
        {
            // Создаем или обновляем вид
            var info = _tileMap.GetOrCreate(tileId);
            // The tile model comes from the map, which creates it if missing. The view is marked
            // selected when its position equals the stored selected tile.
            var tileView = AddOrUpdateView(tileId.GetHashCode(), info) as ITileView;
            if (tileView != null)
                tileView.SetSelection(info.Position == _selectedTileId);

            // Создаем вид для разделителя между тайлами (если не создан).
            if (tileView.Model.RidgeId > 0)
            {
                var pivot = tileView.Model.RidgePivot;
                // A tile with a ridge also needs a view for its ridge pivot tile. When the tile is
                // its own pivot, the view just made already covers it.
                if (pivot != tileId)
                    AddView(pivot.GetHashCode(), _tileMap.GetOrCreate(pivot));
            }

            return tileView;
        }

        /// <summary>
        /// Возвращает прямоугольник, ограниченный сторонами видимому фрустуму камеры. Пересчитывается с учетом текущего смещения карты.
        /// </summary>
        /// <param name="mapCamera">Камера, смотрящая на карту.</param>
        /// <returns></returns>
        private TileIdRect GetTilesInView(Camera mapCamera)
        {
            Vector2 min, max;
            if (CalcVisibleRect(mapCamera, out min, out max))
            {
                // The two corners become tile ids, and Normalize puts them in min/max order before
                // the rectangle is widened.
                var visibleRect = new TileIdRect(_tileMap.CalcTileId(min.x, min.y), _tileMap.CalcTileId(max.x, max.y));
                visibleRect.Normalize();
                visibleRect.Inflate(1, 1); // тайлы видно только на 90%
                return visibleRect;
            }

            // When no corner ray hits the map plane the rectangle is empty, so no tile counts as
            // visible.
            return TileIdRect.Empty;
        }

        /// <summary>
        /// Расчитывает видимую прямоугольную область с учетом расположение камеры и размеров карты.
        /// </summary>
        /// <param name="mapCamera">Камера, смотрящая на карту.</param>
        /// <param name="min">Минимальный край.</param>
        /// <param name="max">Максимальный край.</param>
        /// <returns></returns>
        private bool CalcVisibleRect(Camera mapCamera, out Vector2 min, out Vector2 max)
        {
            int intersections = 0;
            var plane = new Plane(Vector3.up, transform.position);
            float camEdge = CalcCameraFrustumEdge(mapCamera);

            var rays = new Ray[] 
                {
                    mapCamera.ViewportPointToRay(new Vector3(0.0f, 0.0f, 0.0f)), // левая нижняя вершина
                    mapCamera.ViewportPointToRay(new Vector3(0.0f, 1.0f, 0.0f)), // левая верхняя
                    mapCamera.ViewportPointToRay(new Vector3(1.0f, 1.0f, 0.0f)), // правая верхняя
                    mapCamera.ViewportPointToRay(new Vector3(1.0f, 0.0f, 0.0f))  // правая нижняя
                };

            // Min starts at the largest float and max at the smallest, so the first corner sets
            // both.
            min.x = float.MaxValue; min.y = float.MaxValue;
            max.x = float.MinValue; max.y = float.MinValue;

            for (int i = 0; i < rays.Length; i++)
            {
                float dist;

                if (plane.Raycast(rays[i], out dist))
                {
                    // A hit farther than the frustum edge is cut to the edge distance, and its
                    // height is forced onto the map plane.
                    if (dist > camEdge)
                    {
                        _visibleRect[i] = rays[i].GetPoint(camEdge);
                        _visibleRect[i].y = transform.position.y;
                    }
                    else
                        _visibleRect[i] = rays[i].GetPoint(dist);

                    ++intersections;
                }
                else
                {
                    // A ray that misses the plane, for example one parallel to it or pointing
                    // away, is also taken to the edge distance and flattened onto the map height.
                    _visibleRect[i] = rays[i].GetPoint(camEdge);
                    _visibleRect[i].y = transform.position.y;
                }

                // Points are moved into map-local space before the tile conversion, so the current
                // map offset is taken into account.
                var viewPoint = UnityTileHelpers.Unity2TilePosition(transform.InverseTransformPoint(_visibleRect[i]));
                if (viewPoint.x < min.x) min.x = viewPoint.x;
                if (viewPoint.x > max.x) max.x = viewPoint.x;
                if (viewPoint.y < min.y) min.y = viewPoint.y;
                if (viewPoint.y > max.y) max.y = viewPoint.y;
            }

            // One corner hit is enough to report a usable rectangle.
            return intersections > 0;
        }

        /// <summary>
        /// Расчитывает примерную максимальную дальность камеры (для лучей, которые не пересекают карту).
        /// </summary>
        /// <param name="camera">Камера.</param>
        /// <returns>Растояние.</returns>
        private static float CalcCameraFrustumEdge(Camera camera)
        {
            // An orthographic camera simply uses the far clip distance.
            if (camera.orthographic)
                return camera.farClipPlane;

            // For a perspective camera the result is the distance to a far-plane corner. With far
            // 100, FOV 60 and aspect 1.5, h = 100·tan 30° ≈ 57.7, and the length of (86.6, 57.7,
            // 100) is about 144.3.
            float d = camera.farClipPlane;
            float r = camera.fieldOfView * 0.5f * Mathf.Deg2Rad;
            float h = d * Mathf.Tan(r);

            return Vector3.Magnitude(new Vector3(h * camera.aspect, h, d));
        }

        public void SelectView(TileId tileId)
        {
            if (_selectedTileId != tileId)
            {
                // The old selection is cleared before the new one is set. A null from GetView, for
                // a tile without a view, is skipped.
                if (_selectedTileId != TileId.Invalid)
                    GetView(_selectedTileId)?.SetSelection(false);

                // The new view is found through the Position of the map model's tile for that id.
                if (tileId != TileId.Invalid)
                    GetView(_tileMap[tileId].Position)?.SetSelection(true);

                // The id is stored even when no view exists yet, and AddOrUpdateView applies it
                // when that view is later created.
                _selectedTileId = tileId;
            }
        }

        /// <summary>
        /// Получает координаты крайних тайлов карты и расчитывает их в экранные координаты.
        /// Получившиеся координаты задают максимальный/минимальный сдвиг карты.
        /// </summary>
        private void CalculateWorldBorders()
        {
            TileIdRect maxRect = _tileMap.MaxRect;
            TileId pivot = _tileMap.PivotTileId;

            Vector2 maxBounds;
            // Both corners of the maximal rectangle are converted relative to the pivot tile.
            TileHelpers.GetTilePosition2d(maxRect.Max, pivot, out maxBounds.x, out maxBounds.y);

            Vector2 minBounds;
            TileHelpers.GetTilePosition2d(maxRect.Min, pivot, out minBounds.x, out minBounds.y);

            // 0.8660254 equals half of the square root of 3. An odd minimum row widens the low x
            // bound by that amount, and an even maximum row widens the high x bound.
            if (maxRect.Min.Y % 2 != 0 )
                minBounds.x -= 0.8660254f;

            if (maxRect.Max.Y % 2 == 0)
                maxBounds.x += 0.8660254f;

            // For x the bounds are negated and swapped, so minBounds.x = -10 and maxBounds.x = 20
            // give an Offset x range of -20 to 10. For y, maxBounds.y and minBounds.y are negated
            // without swapping.
            _maxVector = new Vector2(-minBounds.x, -maxBounds.y);
            _minVector = new Vector2(-maxBounds.x, -minBounds.y);
        }

        #endregion // Методы
    } // GarrolorMapView
} // Garrolor.Game
