/*
 * Forwards in-game HUD button presses to the parent GameMapState and exposes parts of a separately
 * assigned resources HUD container. Each click handler calls one parent-state method. The two
 * events, the canvas and the hexanite pivot pass straight through to _hudContainer, so that field
 * must be assigned in the editor before any of them is used. The limit and realm-size boxes are
 * driven only through their GameObject active flags.
 */
using System;
using Assets.Scripts.UnitViewSet;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game {
	
public class GameUiBehaviour : GarrolorBehaviour<GameMapState>, IResourcesHudContainer {
	
	
#region IResourcesHudContainer
[SerializeField][Header("IResourcesHudContainer")]
private ResourcesHudContainerBehaviour _hudContainer;

/// <summary>
/// Handlers are attached to the container's own event rather than stored here, so they run when the
/// container raises it and must be removed through this property or the container.
/// </summary>
public event EventHandler BuyHexaniteClicked {
    add { _hudContainer.BuyHexaniteClicked += value; }
    remove { _hudContainer.BuyHexaniteClicked -= value; }
}

public event EventHandler BuyBuildersClicked {
    add { _hudContainer.BuyBuildersClicked += value; }
    remove { _hudContainer.BuyBuildersClicked -= value; }
}

#endregion //IResourcesHudContainer
	
	/* start Unity editor region */
	   
	[SerializeField] private GameObject _limitBox;
	[SerializeField] private GameObject _realmSizeBox;
	
	/* end Unity editor region */


	public bool IsLimitBoxLocked {
	    // The locked state is the box's own active flag, so setting true shows the box, and
	    // reading it reflects changes made to the object elsewhere.
	    get { return _limitBox.activeSelf; }
	    set { _limitBox.SetActive(value); }
	}

	  public bool IsRealmSizeBoxLocked {
	    get { return _realmSizeBox.activeSelf; }
	    set { _realmSizeBox.SetActive(value); }
	}

    #region Unity events handlers

    public void OnOpenWorldMapClick() {
        ParentState.OpenWorldMap();
    }

    public void OnGoToCapitalClicked() {
        ParentState.MoveCameraToCapitalTile();
    }

    public void OnAvatarClicked() {
        ParentState.ShowUserProfileDialog();
    }

    public void OnExitClicked() {
        ParentState.ShowPauseMenu();
    }

    public void OnMailboxClicked() {
        ParentState.OpenMailbox();
    }

    public void OnOpenWorldInfoDialogClicked() {
        ParentState.OpenWorldInfoDialog();
    }

    public void OnStorageInfoClicked() {
		ParentState.OpenGlobalStorageDialog();
	}

    public void OnOpenDailyQuestClicked() {
        ParentState.OpenDailyQuestDialog();
    }

    public void OnOpenDailyBonusClicked() {
        ParentState.OpenDailyBonusDialog();
    }

    public void OnRatinButtonClicked() {
        ParentState.OpenRatinDialog();
    }

    #endregion

    public Canvas HudCanvas {
        get { return _hudContainer.HudCanvas; }
    }

    public Transform HexanitesPivot {
        get { return _hudContainer.HexanitesPivot; }
    }
}
}
