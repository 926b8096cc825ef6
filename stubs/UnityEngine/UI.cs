// Stand-in for UnityEngine.UI and UnityEngine.Events: labels hold their text, images their sprite
// and fill, buttons their click listeners. Nothing is drawn; the host reads labels and clicks buttons.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        public virtual Color color { get; set; } = new Color(1, 1, 1);
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = string.Empty;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;

        public void SetNativeSize()
        {
        }
    }

    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        [Serializable]
        public class ButtonClickedEvent : Events.UnityEvent
        {
        }
    }

    public class ScrollRect : Behaviour
    {
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>
    /// Listeners added in code, plus persistent calls (an object and a method name) as the
    /// Inspector's On Click list holds them; only the persistent ones are copied with a clone.
    /// </summary>
    [Serializable]
    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        private readonly List<(Object target, string method, object argument)> persistent = new List<(Object, string, object)>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        /// <summary>Host-side: an Inspector entry calling a method of target, with an optional argument.</summary>
        public void AddPersistentListener(Object target, string method, object argument = null)
        {
            persistent.Add((target, method, argument));
        }

        /// <summary>Host-side: what a press calls, to find the button that makes a call.</summary>
        public IEnumerable<(Object target, string method, object argument)> PersistentCalls => persistent;
        public IEnumerable<UnityAction> Listeners => listeners;

        public void Invoke()
        {
            foreach ((Object target, string method, object argument) in persistent.ToArray())
            {
                if (target == null)
                    continue;
                object[] args = argument == null ? new object[0] : new[] { argument };
                System.Reflection.MethodInfo info = target.GetType().GetMethods().First(m => m.Name == method && m.GetParameters().Length == args.Length);
                info.Invoke(target, args);
            }

            foreach (UnityAction call in listeners.ToArray())
                call();
        }

        internal UnityEvent CopyPersistent(Func<object, object> remap)
        {
            UnityEvent copy = (UnityEvent)Activator.CreateInstance(GetType());
            foreach ((Object target, string method, object argument) in persistent)
                copy.persistent.Add(((Object)remap(target), method, argument));
            return copy;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public class SceneManager
    {
        /// <summary>The load happens at the end of the frame, as in Unity; the host builds the scene.</summary>
        public static void LoadScene(string sceneName)
        {
            Engine.RequestScene(sceneName);
        }
    }
}

namespace UnityEngine.Purchasing
{
    // Controller.cs imports this namespace; it uses nothing from it (the store is the game's own
    // InAppPurchase stand-in).
    internal static class PurchasingNamespace
    {
    }
}
