// Stand-in for UnityEngine.Transform and RectTransform: a hierarchy with child order and plain
// translation (no rotation or scale applied to positions, which the game never relies on).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 eulerAngles { get; set; }

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        public int childCount => children.Count;

        internal Transform Root
        {
            get
            {
                Transform t = this;
                while (t.parentTransform != null)
                    t = t.parentTransform;
                return t;
            }
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count)
                throw new UnityException("Transform child out of bounds");

            return children[index];
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        internal void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parentTransform == parent)
                return;

            bool before = gameObject.activeInHierarchy;
            Vector3 world = position;

            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parentTransform?.children.Add(this);

            if (worldPositionStays)
                position = world;

            bool after = gameObject.activeInHierarchy;
            if (before != after)
                Engine.ActivationChanged(gameObject, after);
        }

        public void SetAsFirstSibling()
        {
            // A root transform is left as it is in this stub, whereas Unity moves it first among
            // the scene's root objects.
            if (parentTransform == null)
                return;

            parentTransform.children.Remove(this);
            parentTransform.children.Insert(0, this);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }

        internal override void CopyFrom(Component source, System.Func<object, object> remap)
        {
            Transform t = (Transform)source;
            localPosition = t.localPosition;
            localScale = t.localScale;
            eulerAngles = t.eulerAngles;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
        /// <summary>
        /// This stub's rect always starts at the origin and takes sizeDelta as its size; in Unity
        /// the rect is offset by the pivot and widened by the spread of the anchors.
        /// </summary>
        public Rect rect => new Rect(0, 0, sizeDelta.x, sizeDelta.y);

        internal override void CopyFrom(Component source, System.Func<object, object> remap)
        {
            base.CopyFrom(source, remap);
            RectTransform t = (RectTransform)source;
            anchoredPosition = t.anchoredPosition;
            sizeDelta = t.sizeDelta;
        }
    }

    public class UnityException : System.Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}
