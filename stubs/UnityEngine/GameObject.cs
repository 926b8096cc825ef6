// Stand-in for UnityEngine.GameObject: components, active state with Unity's cascading
// activation (Awake on first activation, OnEnable/OnDisable on real changes), component lookup.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool dontDestroyOnLoad;
        internal bool isAsset;
        private bool active = true;
        private readonly RectTransform rectTransform;

        public GameObject(string name)
        {
            this.name = name;
            rectTransform = new RectTransform();
            rectTransform.owner = this;
            components.Add(rectTransform);
            Engine.Register(this);
        }

        // Every object carries a RectTransform, so GetComponent<RectTransform>() finds the transform
        // of any object, UI or not.
        public Transform transform => rectTransform;

        public bool activeSelf => active;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || isAsset)
                    return false;

                for (Transform t = rectTransform; t != null; t = t.parent)
                    if (!t.gameObject.active)
                        return false;

                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value)
                return;

            bool before = activeInHierarchy;
            active = value;
            bool after = activeInHierarchy;

            if (before != after)
                Engine.ActivationChanged(this, after);
        }

        /// <summary>Host-side helper: adds a component the way the editor would.</summary>
        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.owner = this;
            components.Add(component);
            Engine.ComponentAdded(component);
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t && !c.destroyed)
                    return t;

            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed)
                    return c;

            return null;
        }

        /// <summary>
        /// Only objects active in the hierarchy are searched, as in Unity's parameterless overload,
        /// but this stub has no overload that takes an includeInactive flag.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            return Find<T>(this);
        }

        private static T Find<T>(GameObject go)
        {
            if (!go.activeInHierarchy && !go.isAsset)
                return default;

            T found = go.GetComponent<T>();
            if (found != null)
                return found;

            foreach (Transform child in go.transform.children)
            {
                found = Find<T>(child.gameObject);
                if (found != null)
                    return found;
            }

            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy)
                return;

            foreach (Component c in go.components)
                if (c is T t && !c.destroyed)
                    list.Add(t);

            foreach (Transform child in go.transform.children)
                Collect(child.gameObject, includeInactive, list);
        }

        /// <summary>The object and every descendant, parents before children.</summary>
        internal IEnumerable<GameObject> Subtree()
        {
            yield return this;
            foreach (Transform child in rectTransform.children.ToArray())
                foreach (GameObject go in child.gameObject.Subtree())
                    yield return go;
        }
    }
}
