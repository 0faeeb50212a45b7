/*
 * Shows a realm shield icon above an anchor while the buff lasts. Initialize turns the icon on for
 * a shield buff. OnUpdateFrame keeps the icon 0.7 units above the anchor. Update hides the icon
 * once the buff's end time has passed and disables the component.
 */
using System;
using UnityEngine;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;


namespace Garrolor.Game
{
    class GameRealmBuffFrame : UnityUiFrame, IUiRealmBuffFrame
    {
        [SerializeField]
        private GameObject _realmShield;

        private RealmBuffInfo _buffinfo;

        private readonly Vector3 _offset = new Vector3(0f, 0.7f, 0f);

        public void Initialize(GameUiController uiManager, Transform parent, Transform anchor, RealmBuffInfo buffInfo)
        {
            Initialize(uiManager, parent, anchor);
            // Any buff type other than the shield turns nothing on.
            switch (buffInfo.Type)
            {
                case RealmBuffId.RealmShield:
                    _realmShield.SetActive(true);
                    break;
            }

            _buffinfo = buffInfo;
        }

        protected override void OnUpdateFrame(Transform anchorTransform)
        {
            Vector3 resbuildingBuffPos = anchorTransform.position + _offset;


            if (_realmShield != null)
            {
                SetAnchorPosition(_realmShield.transform, resbuildingBuffPos);
            }
        }

        private void Update()
        {
            // The end time is CreateTime plus Timeout, compared with DateTimeHelpers.UnixNow.
            // Setting enabled to false stops further Update calls, so the check runs until the
            // first time it passes.
            if (_buffinfo.CreateTime + _buffinfo.Timeout < DateTimeHelpers.UnixNow)
            {
                _realmShield.SetActive(false);
                enabled = false;
            }
        }
    }
}
