/*
 * View modes of the rating dialog; Realm is an alias equal to RealmRating.
 */
using PrineFen.Foundation.Unity;
using UnityEngine;
using Gui;
using PrineFen.Foundation;

namespace Garrolor.Game
{
    public enum RatingDialogViewModeId
    {
        RealmRating,
        GlobalRating,

        // Other versions' names.
        Realm = RealmRating
    }
}
