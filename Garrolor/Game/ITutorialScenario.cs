/*
 * A disposable tutorial step that Play starts and that raises Finished.
 */
using System;

namespace Garrolor.Game
{
    public interface ITutorialScenario : IDisposable
    {
		void Play();

        event EventHandler Finished;
    }
}
