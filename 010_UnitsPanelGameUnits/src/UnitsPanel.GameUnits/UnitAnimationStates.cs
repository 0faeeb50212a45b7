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
    Marge
  }
}
