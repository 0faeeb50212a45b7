/*
 * Static battle effect for wall explosions, adding no behaviour of its own.
 */
namespace Garrolor.Game
{
    public class GameAutoBattleWallExplosionEffectBehaviour : GameAutoBattleStaticEffectBehaviour
    {
        
    }
}
