// Stand-in for Unity's Transform and RectTransform: the hierarchy with ordered children, Find by
// name or relative '/' path (inactive children too; on a blank object a missing child is made
// blank), SetParent and sibling order. Positions are translations only (no rotation or scale
// maths). Every GameObject's transform is a RectTransform.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Each transform keeps a parent link and an ordered child list. Attach and Detach move it
    /// between a parent's list and Runner.roots, and SetParent runs through them.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 position
        {
            get { return parentTransform is null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform is null ? value : value - parentTransform.position; }
        }

        public Transform parent
        {
            get { return parentTransform; }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        // Walks the children by index, as Unity does, so changes while iterating do not throw.
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++)
            {
                yield return children[i];
            }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            return position + point;
        }

        public Transform Find(string path)
        {
            var found = Lookup(path);
            if (found is null && gameObject.blank)
            {
                found = this;
                foreach (var part in path.Split('/'))
                {
                    var next = found.Child(part);
                    if (next is null)
                    {
                        var go = new GameObject(part, gameObject.asset) { blank = true };
                        next = go.transform;
                        next.Attach(found, found.children.Count);
                    }
                    found = next;
                }
            }
            return found;
        }

        internal Transform Lookup(string path)
        {
            var found = this;
            foreach (var part in path.Split('/'))
            {
                found = found.Child(part);
                if (found is null) return null;
            }
            return found;
        }

        private Transform Child(string name)
        {
            foreach (var child in children)
            {
                if (child.gameObject.name == name) return child;
            }
            return null;
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, parentTransform)) return;
            var world = position;
            var ddol = Runner.RootOf(gameObject).dontDestroy;
            Detach();
            if (parent is null)
            {
                gameObject.dontDestroy = ddol;
                Runner.roots.Add(gameObject);
            }
            else
            {
                Attach(parent, parent.children.Count);
            }
            if (worldPositionStays) position = world;
            Runner.SyncTree(gameObject);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        /// <summary>
        /// On a root object this stub returns without reordering, while Unity also reorders root
        /// objects among the scene's roots.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            var siblings = parentTransform is null ? null : parentTransform.children;
            if (siblings == null) return;
            siblings.Remove(this);
            siblings.Insert(System.Math.Max(0, System.Math.Min(index, siblings.Count)), this);
        }

        internal void Attach(Transform parent, int index)
        {
            Detach();
            parentTransform = parent;
            parent.children.Insert(index, this);
        }

        internal void Detach()
        {
            if (parentTransform is null) Runner.roots.Remove(gameObject);
            else parentTransform.children.Remove(this);
            parentTransform = null;
        }
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// Stored apart from localPosition here, whereas in Unity setting either one moves the
        /// other.
        /// </summary>
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// Built from sizeDelta alone around a centred pivot; Unity's rect also grows by the
        /// parent's size when anchorMin and anchorMax differ, and follows the pivot.
        /// </summary>
        public Rect rect
        {
            get { return new Rect(-sizeDelta.x * 0.5f, -sizeDelta.y * 0.5f, sizeDelta.x, sizeDelta.y); }
        }

        internal void CopyFrom(RectTransform other)
        {
            localPosition = other.localPosition;
            localScale = other.localScale;
            localRotation = other.localRotation;
            anchoredPosition = other.anchoredPosition;
            sizeDelta = other.sizeDelta;
            anchorMin = other.anchorMin;
            anchorMax = other.anchorMax;
        }
    }
}
