/*
 * Supplies the next tutorial scenario, given the help tools it will use.
 */
namespace Garrolor.Game
{
    public interface ITutorialScenarioFactory
	{
        ITutorialScenario GetNextScenario(ITutorialHelpTools helpTools);
	}
}
