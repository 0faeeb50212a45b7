using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>
    /// Класс интерфейса информации гарнизона на карте
    /// </summary>
    internal class GameGarrisonMapFrame : UnityUiFrame, IUiGarrisonMapFrame
    {
        [SerializeField]
        private GameObject _unitCountFrame;
        [SerializeField]
        private Text _unitCountText;

        /// <summary>
        /// Shifts the count mark one unit along negative z from the anchor.
        /// </summary>
        private readonly Vector3 _offset = new Vector3(0f, 0f, -1f);

        public void Initialize(GameUiController uiManager, Transform parent, Transform anchor)
        {
            base.Initialize(uiManager, parent, anchor);
        }
        
        /// <summary>
        /// Метод обновления позиции фрейма (ENG: refreshes position of the frame)
        /// </summary>
        protected override void OnUpdateFrame(Transform anchorTransform)
        {
            // Position updates are skipped when no count frame is assigned.
            if (_unitCountFrame != null)
            {
                Vector3 positionMark = anchorTransform.position + _offset;
                SetAnchorPosition(_unitCountFrame.transform, positionMark);
            }
        }

        /// <summary>
        /// Метод изменения количества юнитов в окне (ENG: changes amount of units in a garrison window)
        /// </summary>
        /// <param name="unitCount"> Количество юнитов в гарнизоне </param>
        public void SetUnitCount(int unitCount)
        {
            // Zero or negative counts hide the frame and leave the old text in place.
            bool isShowing = unitCount > 0;
            if (isShowing)
            {
                string text = "*";
                // Counts of 100 or more show "*" so the label never exceeds two digits: 99 gives
                // "99", 100 gives "*".
                if (unitCount < 100)
                {
                    text = unitCount.ToString();
                }
                _unitCountText.text = text;
            }

            _unitCountFrame.SetActive(isShowing);
        }
    }
}
