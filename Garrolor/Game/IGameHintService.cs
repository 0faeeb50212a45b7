/*
 * Bundles the tutorial hint widgets (arrow, character hint, tap waiter and mask) with their
 * scenario root; Load returns a wait handle for loading them.
 */
using System;
using PrineFen.Foundation;
using UnityEngine;

namespace Garrolor.Game
{
    public interface IGameHintService : IDisposable
    {
        IHintArrow Arrow { get; }
        ICharacterHint CharacterHint { get; }
        ITapWaiter TapWaiter { get; }
        IHintMask Mask { get; }
        GameObject ScenarioRoot { get; }

        IAsyncWaitHandle Load();
    }
}
