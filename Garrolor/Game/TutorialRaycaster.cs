/*
 * Extends the graphic raycaster so a click on the configured sender object can pass through it.
 * When the click lands inside the given rect, the sender's hit is dropped from the results, which
 * lets the objects below receive the event.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Garrolor.Game
{
  public class TutorialRaycaster : GraphicRaycaster
  {
    [SerializeField]
    public GameObject _raycastSender;
    [SerializeField]
    public RectTransform _clickedAreaRectTransform;

    public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
    {
      base.Raycast(eventData, resultAppendList);
      for (int i = 0; i< resultAppendList.Count; i++) {
        // Hits are matched by GameObject name, and only the first match is examined before the
        // break.
        if (resultAppendList[i].gameObject.name == _raycastSender.name) {
          var rt = resultAppendList[i].gameObject.GetComponent<RectTransform>();

          var pos = (Vector3)eventData.position;

          // Slides the screen point along z onto the sender's plane, which passes through its
          // position with normal forward. With forward (0,0,1), d is 0 and the point takes the
          // sender's z.
          var d = (-rt.forward.x * (pos.x - rt.position.x) - rt.forward.y * (pos.y - rt.position.y)) / rt.forward.z;
          pos += new Vector3(0, 0, rt.position.z + d);

          var localPos = _clickedAreaRectTransform.transform.InverseTransformPoint(pos);
          if (_clickedAreaRectTransform.rect.Contains(localPos)) {
            resultAppendList.RemoveAt(i);
          }
          break;
        }
      }
    }
  }
}
