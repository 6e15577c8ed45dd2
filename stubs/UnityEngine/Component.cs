// Stand-in for Unity's Component, Behaviour and MonoBehaviour. The player loop (Runner) finds the
// lifecycle messages (Awake, OnEnable, Start, Update, ...) by reflection, private ones too.
// Coroutines stop when their object is deactivated or destroyed; StartCoroutine on an inactive
// object fails as in Unity.
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return owner.transform; }
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return owner.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                Runner.Sync(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, live, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError(string.Format("Coroutine couldn't be started because the game object '{0}' is inactive!", name));
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            Runner.coroutines.Add(coroutine);
            Runner.Step(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var coroutine in Runner.coroutines)
            {
                if (ReferenceEquals(coroutine.owner, this)) coroutine.done = true;
            }
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }
}
