// Stand-in for Unity's GameObject: one transform, ordered components, SetActive with the
// OnEnable/OnDisable cascade, AddComponent (Awake, then OnEnable, at once; honours RequireComponent),
// GetComponent(s) by assignability and GameObject.Find over the loaded scenes' objects.
// A blank object (scene GUI content made by the host, prefabs and their clones) adds a missing
// concrete component on GetComponent<T>, except that the root of a prefab (or of its clone) carries
// only the game components its .prefab file lists, so a game type missing there stays null (engine
// types are still added); objects the code makes with new GameObject stay strict.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly RectTransform rectTransform;
        internal bool active = true;
        internal bool blank;
        internal bool prefabRoot;  // root of a prefab or of its clone: carries only the game components listed
        internal bool asset;       // prefab asset or object under construction: no lifecycle messages
        internal bool dying;
        internal bool dontDestroy; // read on root objects

        public GameObject(string name) : this(name, false)
        {
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            this.asset = asset;
            rectTransform = new RectTransform();
            rectTransform.owner = this;
            components.Add(rectTransform);
            if (!asset) Runner.Created(this);
        }

        public Transform transform
        {
            get { return rectTransform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                var parent = rectTransform.parent;
                return active && !dying && !destroyed && (parent is null || parent.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Runner.SyncTree(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (FindComponent(required.m_Type0) == null) AddComponent(required.m_Type0);
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.owner = this;
            components.Add(component);
            Runner.Sync(component);
            return component;
        }

        public T GetComponent<T>()
        {
            var component = FindComponent(typeof(T));
            var type = typeof(T);
            if (component == null && blank && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null
                && (!prefabRoot || (type.Namespace ?? string.Empty).StartsWith("UnityEngine")))
            {
                component = AddComponent(type);
            }
            return (T)(object)component;
        }

        public T GetComponentInChildren<T>()
        {
            var found = new List<T>();
            Collect(found, false, true);
            return found.Count > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive, false);
            return found.ToArray();
        }

        internal Component FindComponent(Type type)
        {
            foreach (var component in components)
            {
                if (!component.destroyed && type.IsInstanceOfType(component)) return component;
            }
            return null;
        }

        private bool Collect<T>(List<T> found, bool includeInactive, bool first)
        {
            if (!includeInactive && !activeInHierarchy) return false;
            foreach (var component in components)
            {
                if (component.destroyed || !(component is T match)) continue;
                found.Add(match);
                if (first) return true;
            }
            foreach (var child in rectTransform.children)
            {
                if (child.gameObject.Collect(found, includeInactive, first) && first) return true;
            }
            return false;
        }

        public static GameObject Find(string name)
        {
            var path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            foreach (var root in Runner.roots.ToArray())
            {
                GameObject found;
                if (slash < 0)
                {
                    found = FindByName(root, path);
                }
                else
                {
                    var child = root.name == path.Substring(0, slash) ? root.rectTransform.Lookup(path.Substring(slash + 1)) : null;
                    found = child is null ? null : child.gameObject;
                }
                if (found is object && found.activeInHierarchy) return found;
            }
            return null;
        }

        private static GameObject FindByName(GameObject go, string name)
        {
            if (!go.activeInHierarchy) return null;
            if (go.name == name) return go;
            foreach (var child in go.rectTransform.children)
            {
                var found = FindByName(child.gameObject, name);
                if (found is object) return found;
            }
            return null;
        }
    }
}
