/*
 * Declares commands for selecting, moving, merging and attacking with unit groups; CreateRealm
 * returns a handle to wait on.
 */
using PrineFen.Foundation;

namespace Garrolor.Game
{
	internal interface IUnitControllerCommands
	{
		void TileTapped(TileId tileId);
		void UnitGroupTapped(UnitGroup group);
		void Deselect();
		void Stop();
		void UpdateUiFrames();
		void UpdateButtons();

		void Merge(UnitGroup group);
		void Attack(UnitGroup group);
		void Move(TileId position);
		void Capture();
		void GroupRemoved(int groupId);
		IAsyncWaitHandle CreateRealm();
		
		UnitGroup SelectedGroup();
	}
}
