/*
 * Describes UI frames that follow an anchor Transform and refresh on UpdateFrame, and a menu frame
 * that raises OnMenuItem with an int.
 */
using System;
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    public interface IUnityUiFrame : IUnityUiControl
    {
        Transform Anchor { get; set; }

        void UpdateFrame();
    }

    public interface IUnityUiMenuFrame : IUnityUiFrame
    {
        event Action<int> OnMenuItem;
    }
}
