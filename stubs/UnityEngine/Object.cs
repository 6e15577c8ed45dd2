// Stand-in for Unity's Object: name, fake-null comparison after destruction (==, !=, bool),
// Destroy/DestroyObject (at the end of the frame), DestroyImmediate, DontDestroyOnLoad and
// Instantiate (clones the hierarchy, its components and their serialized fields).
// Also the attributes SerializeField and RequireComponent, and HideFlags.
using System;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        HideAndDontSave = 61
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    public class Object
    {
        internal bool destroyed;
        private string objectName;

        // A component shares the name of its GameObject.
        public string name
        {
            get { return this is Component c && c.gameObject is object ? c.gameObject.name : objectName; }
            set
            {
                if (this is Component c && c.gameObject is object) c.gameObject.name = value;
                else objectName = value;
            }
        }

        public HideFlags hideFlags { get; set; }

        public static bool operator ==(Object x, Object y)
        {
            if (x is null) return y is null || y.destroyed;
            if (y is null) return x.destroyed;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return exists != null;
        }

        public static void Destroy(Object obj)
        {
            if (obj != null) Runner.destroyQueue.Add(obj);
        }

        public static void DestroyObject(Object obj)
        {
            Destroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null) Runner.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target is Component c ? c.gameObject : target as GameObject;
            if (go == null) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            // Only sets a flag that the scene loader skips; Unity also moves the object into its
            // own DontDestroyOnLoad scene.
            go.dontDestroy = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Runner.Clone(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Runner.Clone(original, parent);
        }

        internal Object CloneAsset()
        {
            return (Object)MemberwiseClone();
        }
    }
}
