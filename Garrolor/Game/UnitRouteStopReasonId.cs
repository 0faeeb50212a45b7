/*
 * Route stop reasons; the default is Undefined (0), not None (4).
 */
namespace Garrolor.Game
{
	public enum UnitRouteStopReasonId
	{
		Undefined,
		Enemy,
		Obstacle,
		DestinationIsBusy,
		None,
	}
}
