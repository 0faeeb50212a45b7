/*
 * Popup state that lets the player pick an avatar or an emblem by index. OnPush needs the mode and
 * a UserProfileState.UserProfileChangableParams object. OnLevelLoaded passes the mode to
 * SelectCoatBehaviour, which fills the matching image list. A click comes back through the
 * behaviour to OnImageSelected, which writes the chosen index into that same params object.
 */
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    using PrineFen.Foundation;
    using UnityEngine;

    public class SelectCoat : GarrolorState
    {
        private SelectUserImageStateId _activeMode;
        private UserProfileState.UserProfileChangableParams _pushParams;

        public void OnImageSelected(int imageId)
        {
            // The params object arrived as a push argument, so the caller that pushed this state
            // sees the change through its own reference; any other mode changes nothing.
            switch (_activeMode)
            {
                case SelectUserImageStateId.Avatars:
                    _pushParams.AvatarId = imageId;
                    break;
                case SelectUserImageStateId.Coats:
                    _pushParams.EmblemId = imageId;
                    break;
            }
        }

        public override StatePresentationModeId PresentationMode
        {
            get { return StatePresentationModeId.PopupNotOverlapped; }
        }

        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);

            foreach (object p in args)
            {
                if (p is SelectUserImageStateId)
                {
                    _activeMode = (SelectUserImageStateId)p;
                }
                else if (p is UserProfileState.UserProfileChangableParams)
                {
                    _pushParams = p as UserProfileState.UserProfileChangableParams;
                }
            }

            // Both are required; a missing params object or a mode left at None throws.
            if (_pushParams == null || _activeMode == SelectUserImageStateId.None)
            {
                throw new System.Exception("UserProfileState.StateParams and SelectUserImageStateId are expected as state arguments");
            }
        }

        protected override void OnPop()
        {
            base.OnPop();
            _pushParams = null;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();
            SelectCoatBehaviour selectCoatBehaviour = ContentManager.GetComponent<SelectCoatBehaviour>();

            // Initialization is skipped when the loaded content has no SelectCoatBehaviour.
            if (selectCoatBehaviour != null)
            {
                selectCoatBehaviour.Initialize(_activeMode);
            }
        }
    }

    public class SelectCoatBehaviour : GarrolorBehaviour<SelectCoat>
    {
        [SerializeField] private SelectImageHorizontalBehaviour _avatarsList;
        [SerializeField] private SelectImageHorizontalBehaviour _coatsList;

        public void Initialize(SelectUserImageStateId selectState)
        {
            IReadOnlyList<Sprite> contentImages = null;
            IGameResources resources = ParentState.GameResources;
            SelectImageHorizontalBehaviour imgBehaviour = null;

            // Picks the sprite list, caption and list view for the mode; only Avatars and Coats
            // choose a list.
            switch (selectState)
            {
                case SelectUserImageStateId.Avatars:
                    contentImages = resources.UserAvatars;
                    _avatarsList.SetCaption("selectcoat.select_avatar".Localized().ToUpper());
                    imgBehaviour = _avatarsList;
                    break;

                case SelectUserImageStateId.Coats:
                    contentImages = resources.UserEmblems;
                    _coatsList.SetCaption("selectcoat.select_emblem".Localized().ToUpper());
                    imgBehaviour = _coatsList;
                    break;
            }

            imgBehaviour.Initialize(this, contentImages);
            // Only the chosen list is activated; the other stays as it was.
            imgBehaviour.gameObject.SetActive(true);
        }

        public void OnImageSelected(int imageId)
        {
            // The choice is stored in the state before OnClose is called.
            ParentState.OnImageSelected(imageId);
            OnClose();
        }
    }
}
