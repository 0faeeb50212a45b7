/*
 * A horizontal picker that turns a list of sprites into buttons and pages through them. Initialize
 * creates one button per image, and each button reports its index to SelectCoatBehaviour. The
 * arrow handlers find the first visible item, step by a page of _childsOnPage items and animate
 * the content root there. The scrollbar callback enables or disables the arrows. The paging logic
 * counts only the first half of ContentRoot's children as items.
 */
using UnityEngine.UI;

namespace Garrolor.Game
{
    using System.Collections;
    using PrineFen.Foundation;
    using PrineFen.Foundation.Unity;
    using UnityEngine;

    public class SelectImageHorizontalBehaviour : MonoBehaviour
    {
        [SerializeField] private SelectImageUiData _uiData;
        [SerializeField] private int _childsOnPage;
        [SerializeField] private Button _closebutton;

        public void Initialize(SelectCoatBehaviour parent, IReadOnlyList<Sprite> contentImages)
        {
            for (int i = 0; i < contentImages.Count; ++i)
            {
                Button newCoatButton = Instantiate(_uiData.Prefab);
                newCoatButton.transform.SetParent(_uiData.ContentRoot, false);
                newCoatButton.image.sprite = contentImages[i];
                // Copied into a local so each click handler keeps its own index instead of sharing
                // the loop variable.
                int coatId = i;
                newCoatButton.onClick.AddListener(() => parent.OnImageSelected(coatId));
                newCoatButton.gameObject.SetActive(true);
            }

            _closebutton.GetComponentInChildren<Text>().text = "buttons.back".Localized().ToUpper();

            UpdateArrowButtonsState();
        }

        public void SetCaption(string caption)
        {
            _uiData.Caption.text = caption;
        }

        public void OnLeftButtonClicked()
        {
            int currentPrefabNum = GetFirstPrefabIndex();
            // Steps back one page, clamped at the first item; for example, from index 2 with 3 per
            // page it goes to 0.
            currentPrefabNum = Mathf.Max(0, currentPrefabNum - _childsOnPage);
            StartCoroutine(MoveAnimation(_uiData.ContentRoot.gameObject, GetNextPrefabPosition(currentPrefabNum), 1.0f));
        }

        public void OnRightButtonClicked()
        {
            int currentPrefabNum = GetFirstPrefabIndex();
            // The item count is half the number of children, rounded down.
            int contentIconsCount = _uiData.ContentRoot.childCount / 2;

            // Steps forward a page but never past the last full page, and the extra term adds 1
            // when the child count is odd. For example, with 10 children (5 items) and 3 per page,
            // starting from 0 gives min(3, 5 - 3 + 0) = 2.
            currentPrefabNum = Mathf.Min(currentPrefabNum + _childsOnPage,
                contentIconsCount - _childsOnPage + (_uiData.ContentRoot.childCount - contentIconsCount * 2));

            StartCoroutine(MoveAnimation(_uiData.ContentRoot.gameObject, GetNextPrefabPosition(currentPrefabNum), 1.0f));
        }

        public void OnSliderValueChancged()
        {
            UpdateArrowButtonsState();
        }

        /// <summary>
        /// Returns the first item whose x, truncated to int, is at or right of the viewport's left
        /// edge, which is the negated x of the content root. Returns 0 when none matches.
        /// </summary>
        private int GetFirstPrefabIndex()
        {
            Vector3 arrowMask = _uiData.ContentRoot.localPosition;
            int num = _uiData.ContentRoot.childCount / 2;
            for(int i = 0; i < num; ++i)
            {
                RectTransform go = _uiData.ContentRoot.GetChild(i) as RectTransform;
                Vector3 goPos = go.localPosition;
                if((int)goPos.x >= (int)-arrowMask.x && (int)goPos.x + (int)go.sizeDelta.x >= (int)-arrowMask.x)
                {
                    return i;
                }
            }

            return 0;
        }

        private Vector3 GetNextPrefabPosition(int topIndex)
        {
            Vector3 nextLocalPosition = _uiData.ContentRoot.localPosition;
            // Negating the item's x moves the content so that item sits at the content origin; y
            // and z stay as they are.
            nextLocalPosition.x = -_uiData.ContentRoot.GetChild(topIndex).localPosition.x;
            return nextLocalPosition;
        }

        private IEnumerator MoveAnimation(GameObject go, Vector3 newPos, float animationTime)
        {
            // Inertia is switched off while the tween runs and switched back on when it ends.
            _uiData.ScrollRect.inertia = false;
            float startTime = Time.time;
            WaitForEndOfFrame wait = new WaitForEndOfFrame();
            Vector3 startPos = go.transform.localPosition;

            while (true)
            {
                float elapsedTime = Time.time - startTime;
                // Clamped so the last frame lands exactly on newPos even when the elapsed time
                // overshoots.
                float completed = Mathf.Clamp(elapsedTime / animationTime, 0.0f, 1.0f);
                go.transform.localPosition = CubicInterpolation(startPos, newPos, completed);
                if (elapsedTime >= animationTime)
                {
                    break;
                }
                yield return wait;
            }

            _uiData.ScrollRect.inertia = true;
        }

        private Vector3 CubicInterpolation(Vector3 start, Vector3 end, float amount)
        {
            // Smoothstep easing, 3t² − 2t³: t = 0.25 gives 0.15625 and t = 0.5 gives 0.5, so the
            // motion starts and ends slowly.
            amount = amount * amount * (3 - 2 * amount);
            return start + (end - start) * amount;
        }

        private void UpdateArrowButtonsState()
        {
            bool buttonLeft = true;
            bool buttonRight = true;

            int num = _uiData.ContentRoot.childCount / 2;
            float scrollValue = _uiData.Scroll.value;

            if (num > 0)
            {
                // When all items fit on one page, both arrows are off. Otherwise an arrow is off
                // only at its own end of the scrollbar, within 0.001 of 0 or 1.
                if (num <= _childsOnPage)
                {
                    buttonLeft = false;
                    buttonRight = false;
                }    
                else if (scrollValue >= 0.999f)
                {
                    buttonRight = false;
                }
                else if (scrollValue < 0.001f)
                {
                    buttonLeft = false;
                }
            }
            else
            {
                // With no items, both arrows are off.
                buttonLeft = false;
                buttonRight = false;
            }

            _uiData.LeftButton.interactable = buttonLeft;
            _uiData.RightButton.interactable = buttonRight;
        }

        [System.Serializable]
        public class SelectImageUiData
        {
            public Button Prefab;
            public Transform ContentRoot;
            public Text Caption;
            public Scrollbar Scroll;
            public ScrollRect ScrollRect;
            public Button LeftButton;
            public Button RightButton;
        }
    }
}
