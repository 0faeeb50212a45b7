/*
 * Defines a disposable Unity UI frame contract that accepts a unit count.
 */
namespace Garrolor.Game
{
    public interface IUiGarrisonMapFrame : PrineFen.Foundation.Unity.IUnityUiFrame,
                                           System.IDisposable
    {
        void SetUnitCount(int unitCount);
    }
}
