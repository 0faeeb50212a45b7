/*
 * Creates a unit group for a user at a tile during the tutorial, and finishes once the creation
 * command's wait handle completes. The map is locked first, and nothing in this class unlocks it.
 */
using System.Collections;

namespace Garrolor.Game
{
    internal class CreateBackupTutorialScenario : TutorialScenarioBase
    {
        private TileId _position;
        private int _userId;
        private UnitArray _units;

        #region Public Interface

        public CreateBackupTutorialScenario() { }
        internal void Initialize(ITutorialHelpTools helpTools, int userId, TileId position, UnitArray units)
        {
            base.Initialize(helpTools);
            _userId = userId;
            _units = units;
            _position = position;
        }

        public override void Play()
        {
            StartCoroutine(CreateBackup());
        }
        #endregion //Public Interface

        #region Private

        private IEnumerator CreateBackup()
        {
            _helpTools.LockMapMovement();
            var op = _gameCommands.Tutorial.CreateUnitGroup(_userId, _units, _position);
            // Finish is called only after the creation command has completed, so the next step
            // starts after it.
            yield return op.WaitHandle;
            Finish();
        }
        #endregion //Private
    }
}
