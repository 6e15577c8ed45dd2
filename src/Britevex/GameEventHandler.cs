/*
 * Declares the callback type for handlers that take a single GameEvent.
 */
using UnityEngine;

namespace Britevex
{
    public delegate void GameEventHandler(GameEvent gameEvent);
}
