/*
 * Declares the Backgammon effect kinds: streak, block and bonus.
 */
namespace Backgammon
{
    public enum EffectType
    {
        Streak, Block, Bonus
    }
}
