/*
 * Forwards System.Diagnostics trace output to the given console under the listener name "Debug".
 * Write and WriteLine both go to Log, so the distinction between them is lost, and Fail goes to
 * LogError, always with this listener as the context.
 */
using System.Diagnostics;

namespace PrineFen.Foundation.Unity
{
    // Class represents Unity-based trace listener that logs to Unity's console data.
    internal sealed class UnityTraceListener : TraceListener, INamedContext
    {
        private readonly IConsole _console;

        public UnityTraceListener(IConsole console)
            : base("Debug")
        {
            _console = console;
        }

        public override void Fail(string message)
        {
            _console.LogError(this, message);
        }

        public override void Write(string message)
        {
            _console.Log(this, message);
        }

        public override void WriteLine(string message)
        {
            _console.Log(this, message);
        }
    }
}
