/*
 * Enumerates four unit actions, Idle, GoTo, RunTo and FightTo.
 */
namespace Garrolor.Game
{
  enum ActionForUnit
  {
    Idle,
    GoTo,
    RunTo,
    FightTo
  }
}
