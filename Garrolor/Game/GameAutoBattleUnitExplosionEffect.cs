/*
 * Static battle effect for unit explosions, adding no behaviour of its own.
 */
namespace Garrolor.Game
{
    public class GameAutoBattleUnitExplosionEffect : GameAutoBattleStaticEffectBehaviour
    {
        
    }
}
