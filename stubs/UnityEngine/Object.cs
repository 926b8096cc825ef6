// Stand-in for UnityEngine.Object, Component, Behaviour and MonoBehaviour: the engine's object
// model with Unity's semantics the game's scripts lean on (destroyed objects compare equal to
// null, Instantiate clones a hierarchy and wakes it, coroutines and Invoke run on the engine's
// frame loop in Engine.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        private string objectName;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Clone(original, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Clone(original, parent, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // The rotation argument is ignored, whereas Unity gives the clone that rotation.
            return Clone(original, null, position);
        }

        private static T Clone<T>(T original, Transform parent, Vector3? position) where T : Object
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");

            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            GameObject copy = Cloner.CloneHierarchy(source, parent, position);

            if (original is GameObject)
                return copy as T;

            int index = source.components.IndexOf(original as Component);
            return copy.components[index] as T;
        }

        public static void Destroy(Object obj)
        {
            if (obj == null)
                return;

            Engine.ScheduleDestroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null)
                return;

            // The stub marks the root of whatever hierarchy the target is in, while Unity applies
            // this only to root objects and logs a warning for any other object.
            go.transform.Root.gameObject.dontDestroyOnLoad = true;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = x is null || x.destroyed;
            bool yNull = y is null || y.destroyed;

            if (xNull || yNull)
                return xNull && yNull;

            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // This gives the short type name, while Unity's ToString shows the namespace-qualified
            // name, as in "(UnityEngine.Camera)".
            return name + " (" + GetType().Name + ")";
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;

        public Transform transform => owner.transform;

        public override string name
        {
            get { return owner.name; }
            set { owner.name = value; }
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return owner.GetComponentInChildren<T>();
        }

        /// <summary>
        /// Copies this component's state from the same component of the cloned original. Engine
        /// components copy every field of their own classes; game scripts copy what Unity serializes.
        /// </summary>
        internal virtual void CopyFrom(Component source, Func<object, object> remap)
        {
            for (Type t = GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (this is MonoBehaviour && !Serialization.IsSerialized(field))
                        continue;

                    field.SetValue(this, Serialization.DeepCopy(field.GetValue(source), field.FieldType, remap));
                }
            }
        }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                    return;

                isEnabled = value;

                if (this is MonoBehaviour mb && owner != null && owner.activeInHierarchy && mb.awoken)
                {
                    if (value)
                        Engine.SendMessage(mb, "OnEnable");
                    else
                        Engine.SendMessage(mb, "OnDisable");
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (owner == null || !owner.activeInHierarchy)
            {
                // The stub logs this at the normal level, whereas Unity reports it as an error, as
                // it does for the failed Invoke below.
                Debug.Log("Coroutine couldn't be started because the game object '" + owner?.name + "' is inactive!");
                return null;
            }

            Coroutine coroutine = new Coroutine(this, routine);
            Engine.AddCoroutine(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                routine.stopped = true;
        }

        public void StopAllCoroutines()
        {
            Engine.StopCoroutines(this);
        }

        public void Invoke(string methodName, float time)
        {
            MethodInfo method = Engine.FindMethod(GetType(), methodName);
            if (method == null)
            {
                Debug.Log("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }

            Engine.AddInvoke(this, method, time);
        }
    }
}
