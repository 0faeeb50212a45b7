/*
 * Unity utilities for UI layout and scene queries. They clear a transform's children, measure a
 * unit group's model height, and convert between world, viewport and canvas anchor coordinates.
 * They also find components across a scene's root objects, sample a quadratic Bezier curve and
 * derive a CanvasScaler scale factor. The methods stand alone, except that GetHeightInPixels
 * relies on GetScaleFactor and the Canvas overload of GetUiAnchorPosition delegates to the
 * resolution overload.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Garrolor.Game
{
	public static class UnityUiHelper
	{
		#region Public methods.
		#region Game.
		public static void DestroyAllChildren(Transform parent)
		{
			while (parent.childCount > 0)
			{
				// Detaching before Destroy is needed because Unity defers Destroy to the end of
				// the frame. Without SetParent(null), childCount would never drop and the loop
				// would not end.
				var child = parent.GetChild(0);
				// Deatach child within parent.
				child.SetParent(null);
				Object.Destroy(child.gameObject);
			} // while child exists.
		} // DestroyAllChildren


		/// <summary>
		/// Gets the height of the group.
		/// </summary>
		/// <returns>The group height.</returns>
		/// <param name="group">Group.</param>
		/// <param name="resources">Game resources.</param>
		public static float GetGroupHeight(UnitGroup group, IGameResources resources)
		{
			float height = 0.0f;
			// A hero alone sets the height; otherwise the tallest of the unit types is used, and
			// an empty group with no hero yields 0.
			if (group.Hero != null)
			{
				height = resources.GetHero3dModelHeight(group.Hero.Type);
			} // if has hero.
			else if (!group.IsEmpty)
			{
				foreach (UnitTypeId unitType in group.UnitTypes)
				{
					float unitHeight = resources.GetUnit3dModelHeight(unitType, 1);
					if (height < unitHeight)
						height = unitHeight;
				} // foreach unit
			} // if has other units.
			return height;
		} // GetGroupHeight

		/// <summary>
		/// Responsible for determining anchor for UI object. Convert global position to UI anchor's like position, we can
		/// specify coordinates of viewport system.
		/// </summary>
		/// <param name="rectTransform">UI object to position.</param>
		/// <param name="targetViewportPoint">Coordinates within viewport system.</param>
		/// <returns>AnchorPosition.</returns>
		public static Vector2 GetAnchoredPosition(RectTransform rectTransform, Vector2 targetViewportPoint)
		{
			// Briefly moves the transform to the viewport point, placed at the canvas plane
			// distance, so that Unity computes the matching anchoredPosition. It then restores the
			// original local position, leaving the object where it started.
			Camera camera = rectTransform.GetComponentInParent<Camera>();
			Canvas canvas = rectTransform.GetComponentInParent<Canvas>();
			Vector3 currentLocalPosition = rectTransform.localPosition;
			Vector3 targetPosition = new Vector3(targetViewportPoint.x, targetViewportPoint.y, canvas.planeDistance);
			Vector3 targetGlobalPosition = camera.ViewportToWorldPoint(targetPosition);
			rectTransform.position = targetGlobalPosition;
			Vector2 targetAnchoredPosition = rectTransform.anchoredPosition;
			rectTransform.localPosition = currentLocalPosition;
			return targetAnchoredPosition;
		}//of GetAnchoredPosition

		public static T GetComponentInScene<T>(Scene scene, bool includeInactive = false) where T : class
		{
			Component result = null;
			GameObject[] rootGameObjects = scene.GetRootGameObjects();
			for (int index = 0; index < rootGameObjects.Length; index++)
			{
				// Returns the first match in root order, searching each root's whole hierarchy, or
				// null when no root has one.
				result = rootGameObjects[index].GetComponentInChildren(typeof(T), includeInactive);
				if (result != null)
					break;
			}
			return result as T;
		}//of GetComponentInScene

		public static T[] GetComponentsInScene<T>(Scene scene, bool includeInactive = false) where T : class
		{
			List<Component> componentContainer = new List<Component>();

			GameObject[] rootGameObjects = scene.GetRootGameObjects();
			for (int index = 0; index < rootGameObjects.Length; index++)
			{
				componentContainer.AddRange(rootGameObjects[index].GetComponentsInChildren(typeof(T), includeInactive));
			}

			// Components are gathered per root in root order; the 'as T' cast lets T be an
			// interface as well as a component type.
			return componentContainer.ConvertAll(component => component as T).ToArray();
		}//of GetComponentsInScene
		#endregion
		#region Uty
		public static Vector2 GetUiAnchorPosition(Camera camera, Canvas canvas, Vector3 worldPosition)
		{
			Vector2 resolution = canvas.GetComponent<RectTransform>().sizeDelta;
			return GetUiAnchorPosition(camera, resolution, worldPosition);
		}

		public static Vector2 GetUiAnchorPosition(Camera camera, Vector2 resolution, Vector3 worldPosition)
		{
			Vector3 vieportPoint = camera.WorldToViewportPoint(worldPosition);
			// Viewport coordinates run from 0 to 1, so scaling by the resolution gives a position
			// measured from the bottom-left corner; for example, viewport (0.5, 0.25) at 1920x1080
			// gives (960, 270).
			return new Vector2(vieportPoint.x * resolution.x, vieportPoint.y * resolution.y);
		}

		public static Vector2 GetPointOnBezuerCurve(Vector2 p0, Vector2 p1, Vector2 p2, float t)
		{
			float inverseT = 1.0f - t;
			// Quadratic Bezier: t = 0 returns p0, t = 1 returns p2, and t = 0.5 returns 0.25·p0 +
			// 0.5·p1 + 0.25·p2.
			return inverseT * inverseT * p0 + 2.0f * t * inverseT * p1 + t * t * p2;
		}//of GetPointOnBezuerCurve


		public static float GetScaleFactor(CanvasScaler canvasScaler)
		{
			var scaleX = canvasScaler.referenceResolution.x / Screen.width;
			var scaleY = canvasScaler.referenceResolution.y / Screen.height;
			// Blends the reference-to-screen ratios by matchWidthOrHeight and inverts the result;
			// for example, a 1920x1080 reference on a 960x540 screen gives ratios of 2 and 2, so
			// the factor is 0.5.
			return 1.0f / Mathf.Lerp(scaleX, scaleY, canvasScaler.matchWidthOrHeight);
		}

		public static int GetHeightInPixels(Transform transform)
		{
			var allHeight = ((RectTransform)transform).rect.height;
			var scaler = GetScaleFactor(transform.GetComponentInParent<CanvasScaler>());
			// Rect height is in canvas units; multiplying by the scale factor converts it to
			// screen pixels, truncated toward zero.
			return (int)(allHeight * scaler);
		}

		public static void GetVieportCoordinates(RectTransform rectTransform, out Vector2 center01, out Vector2 size01)
		{
			// A null transform yields zero center and size rather than throwing.
			if (rectTransform == null)
			{
				center01 = Vector2.zero;
				size01 = Vector2.zero;
				return;
			}

			var canvas = rectTransform.GetComponentInParent<Canvas>();
			var canvasRect = canvas.GetComponent<RectTransform>();

			var camera = canvas.worldCamera;
			var worldPoint = rectTransform.TransformPoint(rectTransform.rect.center);
			// center01 is a viewport point running from 0 to 1 across the camera view; assigning
			// the Vector3 to a Vector2 drops the depth.
			center01 = camera.WorldToViewportPoint(worldPoint);
			var canvasSize = canvasRect.sizeDelta;
			// Size is a fraction of the canvas size; for example, a 480-wide rect on a 1920-wide
			// canvas gives 0.25.
			size01 = new Vector2(rectTransform.rect.size.x / canvasSize.x, rectTransform.rect.size.y / canvasSize.y);
		}
		#endregion
		#endregion
	} // of class UnityUiHelper
} // of namespace Garrolor.Game
