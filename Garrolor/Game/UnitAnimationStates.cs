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

    // Other versions' names: BeginAction is an arriving group's walk into its place on the tile (nothing captures on arrival), Jump the capture.
    BeginAction = Walk,
    Jump = Capture
  }
}
