/*
 * Marks a game data record (GameData); callers use nothing through it.
 */
namespace Britevex
{
    public interface IGameData
    {
    }
}
