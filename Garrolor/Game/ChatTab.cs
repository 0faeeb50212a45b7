/*
 * Lists the three chat tabs: contacts, guild and private.
 */
using PrineFen.Foundation;
using UnityEngine;

namespace Garrolor.Game
{
    public enum ChatTab
    {
        Contacts,
        Guild,
        Private
    }
}
