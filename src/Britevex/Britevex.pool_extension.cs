/*
 * Spawns particle effects from the PoolManager pool named Fx and returns them to it once they
 * finish. The first access to the pool fetches it and starts a coroutine on it that runs every
 * frame, despawning any auto-despawn effect that is no longer alive or whose object is inactive.
 * Spawn feeds that coroutine by adding effects to a shared set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;

namespace Britevex
{
	public static class ParticleUtil
	{
		static SpawnPool _pool;

		static SpawnPool pool
		{
			get
			{
				// With no Fx pool registered, _pool stays null and every later access looks it up
				// again.
				if (_pool == null)
				{
					if (PoolManager.Pools.TryGetValue("Fx", out _pool))
					{
						_pool.StartCoroutine(RepeatAutoDespawn());
					}
				}

				return _pool;
			}
		}

		public static float GetMaxEmitDuration(this ParticleSystem particle)
		{
			var childs = particle.GetComponentsInChildren<ParticleSystem>(true);

			float duration = 0;

			for (int i = 0; i < childs.Length; ++i)
			{
				var child = childs[i];
				var dur = child.main.duration;

				if (dur > duration)
				{
					duration = dur;
				}
			}

			return duration;
		}

		public static ParticleSystem Spawn(string prefabName, Transform parent, bool autoDespawn = true)
		{
			var prefab = pool.prefabs[prefabName].GetComponent<ParticleSystem>();

			return Spawn(prefab, parent, autoDespawn);
		}

		public static ParticleSystem Spawn(ParticleSystem prefab, Transform parent, bool autoDespawn = true)
		{
			var trans = pool.Spawn(prefab.transform, parent);

			if (trans == null)
			{
				return null;
			}

			// Copies the prefab's local transform, so the effect keeps the same offset, rotation
			// and scale under the new parent.
			trans.localPosition = prefab.transform.localPosition;
			trans.localRotation = prefab.transform.localRotation;
			trans.localScale = prefab.transform.localScale;

			var spawned = trans.GetComponent<ParticleSystem>();

			if (autoDespawn)
			{
				autoDespawnEmitters.Add(spawned);
			}

			return spawned;
		}

		public static void Despawn(ParticleSystem emitter)
		{
			var trans = emitter.transform;

			if (pool.IsSpawned(trans))
			{
				pool.Despawn(trans, pool.group);
				emitter.Clear(true);
			}
		}


		static HashSet<ParticleSystem> autoDespawnEmitters = new HashSet<ParticleSystem>();

		static IEnumerator RepeatAutoDespawn()
		{
			autoDespawnEmitters.Clear();

			var removeList = new List<ParticleSystem>();

			while (true)
			{
				yield return null;

				if (autoDespawnEmitters.Count > 0)
				{
					// Finished effects are gathered into a separate list first because the set
					// cannot be changed while it is being enumerated.
					foreach (var emitter in autoDespawnEmitters)
					{
						if (emitter.IsAlive(true) == false || emitter.gameObject.activeInHierarchy == false)
						{
							removeList.Add(emitter);
						}
					}

					if (removeList.Count > 0)
					{
						autoDespawnEmitters.ExceptWith(removeList);

						removeList.ForEachItem(e =>
						{
							Despawn(e);
						});

						removeList.Clear();
					}
				}
			}
		}
    }
}
