/*
 * Shows an ad by product id when IsReady is true, and reports Success, or Fail with a string.
 */
using System;
using PrineFen.Foundation;

namespace Garrolor.Game
{
    public interface IAdsManager
    {
        event EventHandler Success;
        event EventHandler<DataEventArgs<string>> Fail;

        bool IsReady { get; }

        void Show(string productId);
    }
}
