/*
 * Generic effect resource with the type name "Effect". When reset to defaults, it moves its own
 * object back to DefaultLayer after the base reset.
 */
namespace Garrolor.Game
{
    using PrineFen.Foundation.Unity;

    public class GameEffectBehaviour : GameResourceBehaviour
    {
        public override string TypeName
        {
            get { return "Effect"; }
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            gameObject.SetLayer(DefaultLayer);
        }
    }
}
