namespace Garrolor.Game
{
  public enum UnitAnimationStates
  {
    Idle,
    Walk,
    Run,
    Fight,
    Capture,
    Die,
    Win,
    Rear,
    Marge,

    // Other versions' names: the capture is the action a group begins on arrival.
    BeginAction = Capture,
    Jump = Capture
  }
}
