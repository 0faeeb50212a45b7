/*
 * Describes a disposable UI element whose only state is whether it is visible.
 */
using System;

namespace PrineFen.Foundation.Unity
{
    public interface IUnityUiControl : IDisposable
    {
        bool Visible { get; set; }
    }
}
