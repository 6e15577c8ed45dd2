/*
 * Routes game events to handlers keyed by the event's exact runtime type. Callers register a
 * handler for a GameEvent subclass, and TriggerEvent invokes every handler stored under the type
 * of the object passed in. Handlers run synchronously, in registration order, on the calling
 * thread.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Britevex
{
    public class GameEventSystem
    {
        /// <summary>
        /// The delegate lives in a class so that += and -= change the stored value in place,
        /// without reassigning the dictionary entry.
        /// </summary>
        private class GameEventListener
        {
            public GameEventHandler GameEvent;
        }

        private Dictionary<Type, GameEventListener> gameEventListenerTable = new Dictionary<Type, GameEventListener>();

        public void RegisterHandler(string eventTypeName, GameEventHandler handler)
        {
            // Type.GetType returns null for a name it cannot resolve, and the overload below turns
            // that into ArgumentNullException.
            RegisterHandler(Type.GetType(eventTypeName), handler);
        }

        public void RegisterHandler(Type eventType, GameEventHandler handler)
        {
            if (handler == null || eventType == null)
            {
                throw new ArgumentNullException();
            }

            if (!typeof (GameEvent).IsAssignableFrom(eventType))
            {
                throw new ArgumentException();
            }

            GameEventListener gameEventListener;
            if (gameEventListenerTable.TryGetValue(eventType, out gameEventListener))
            {
                // Adding the same handler twice makes it run twice per event.
                gameEventListener.GameEvent += handler;
            }
            else
            {
                gameEventListener = new GameEventListener();
                gameEventListener.GameEvent += handler;
                gameEventListenerTable.Add(eventType, gameEventListener);
            }
        }

        public void UnregisterHandler(Type eventType, GameEventHandler handler)
        {
            if (handler == null || eventType == null)
            {
                throw new ArgumentNullException();
            }

            if (!typeof (GameEvent).IsAssignableFrom(eventType))
            {
                throw new ArgumentException();
            }

            GameEventListener gameEventListener;
            if (gameEventListenerTable.TryGetValue(eventType, out gameEventListener))
            {
                // Removes one registration; the entry stays in the table even when its delegate
                // becomes null, which is why TriggerEvent checks for null.
                gameEventListener.GameEvent -= handler;
            }
        }

        public void TriggerEvent(GameEvent gameEvent)
        {
            GameEventListener gameEventListener;
            // Lookup is by exact type, so a handler registered for a base event type does not fire
            // for a derived event.
            if (gameEventListenerTable.TryGetValue(gameEvent.GetType(), out gameEventListener))
            {
                if (gameEventListener.GameEvent != null)
                {
                    gameEventListener.GameEvent(gameEvent);
                }
            }
        }
    }
}
