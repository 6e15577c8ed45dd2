/*
 * Base of every game event (the Ge* classes in GameEvent.cs). GameEventSystem routes an event by
 * its exact runtime type; the base itself carries nothing.
 */
namespace Britevex
{
    public class GameEvent
    {
    }
}
