/*
 * Keeps a static registry of live Windler components, keyed by their concrete class name, so
 * scripts can look them up without searching the scene. Awake appends each instance to its class's
 * list and OnDestroy takes it out, dropping the key once the list is empty. The Find methods read
 * these lists in the order the instances woke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Britevex
{
	public class Windler : MonoBehaviour
	{
        private static Dictionary<string, List<Windler>> windlerMap = new Dictionary<string, List<Windler>>();

        public static T Find<T>() where T : Windler
        {
            // The lookup keys on typeof(T).Name, so a subclass of T is never returned here because
            // it registers under its own class name.
            var className = typeof(T).Name;

            if (windlerMap.TryGetValue(className, out List<Windler> windlers))
            {
                // Index 0 always exists, because OnDestroy removes the key as soon as its list
                // becomes empty.
                return windlers[0] as T; // 가장 오래된 항목 반환
            }

            return null;
        }

        public static T Find<T>(Func<T, bool> match) where T : Windler
        {
            var className = typeof(T).Name;

            if (windlerMap.TryGetValue(className, out List<Windler> windlers))
            {
                return windlers.OfType<T>().FirstOrDefault(match);
            }

            return null;
        }

        public static T[] FindAll<T>() where T : Windler
        {
            var className = typeof(T).Name;

            if (windlerMap.TryGetValue(className, out List<Windler> windlers))
            {
                return windlers.OfType<T>().ToArray();
            }

            return new T[0];
        }

        /// <summary>
        /// Subclasses that override this must call base.Awake, or the instance never registers.
        /// </summary>
        protected virtual void Awake()
		{
            var className = GetType().Name;
            
            if (!windlerMap.TryGetValue(className, out List<Windler> windlers))
            {
                windlers = new List<Windler>();
                windlerMap.Add(className, windlers);
            }

            windlers.Add(this);
        }

		protected virtual void OnDestroy()
		{
			var className = GetType().Name;

			if (windlerMap.TryGetValue(className, out List<Windler> windlers))
			{
				windlers.Remove(this);

				if (windlers.Count == 0)
				{
					windlerMap.Remove(className);
				}
			}
		}
	}
}
