// Part of the stand-in for the Unity engine: pointer events, and the start's simulated pointer (Simulate*).
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public InputButton button { get; set; }
    }

    // UI components live on RectTransforms; adding one turns the object's Transform into one.
    public abstract class UIBehaviour : MonoBehaviour
    {
        internal override void OnAttached() { if (!(transform is RectTransform)) gameObject.AddComponent<RectTransform>(); }
    }

    public class EventSystem
    {
        public static EventSystem current { get; } = new EventSystem();
        static GameObject s_over;
        static List<GameObject> s_hovered = new List<GameObject>();

        static List<T> Handlers<T>(GameObject go) where T : class
        {
            var l = new List<T>();
            if (go != null && go.activeInHierarchy)
                foreach (var c in go.GetComponents<Component>()) if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) l.Add(h);
            return l;
        }
        // As in the engine, an exception in a handler is logged and the event goes on to the next one.
        static bool Execute<T>(GameObject go, Action<T> send) where T : class
        {
            var l = Handlers<T>(go);
            foreach (var h in l)
            {
                try { send(h); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return l.Count > 0;
        }
        // The nearest object from go upwards that has a handler of T.
        static GameObject HandlerObject<T>(GameObject go) where T : class
        {
            for (var t = go == null ? null : go.transform; t != null; t = t.parent) if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }

        // Moves the pointer onto target: exit goes to each object it leaves, enter to each it comes over (target and its parents).
        static void MoveTo(GameObject target)
        {
            if (target != null && target == s_over) return;
            var chain = new List<GameObject>();
            for (var t = target == null ? null : target.transform; t != null; t = t.parent) chain.Add(t.gameObject);
            var old = s_hovered;
            s_hovered = chain; s_over = target;
            var d = new PointerEventData(current);
            foreach (var go in old) if (!chain.Contains(go)) Execute<IPointerExitHandler>(go, h => h.OnPointerExit(d));
            foreach (var go in chain) if (!old.Contains(go)) Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(d));
        }

        // Puts the pointer over target (moving Input.mousePosition to its centre, or to a given point) and sends enter/exit only.
        public static void SimulatePointerEnter(GameObject target, Vector3? position = null)
        {
            if (target == null || !target.activeInHierarchy) return;
            Input.SimulateMousePosition(position ?? target.transform.position);
            MoveTo(target);
        }

        public static void SimulatePointerExit() => MoveTo(null);

        // A left click on target: enter, down (bubbled to the nearest handler), up to the pressed object, then click
        // if the pressed object is also target's nearest click handler. The pointer stays over target afterwards.
        // As in the engine, the click is handled within a frame, so a scene it loads is built once that frame's work is done.
        public static bool SimulateClick(GameObject target, Vector3? position = null)
        {
            if (target == null || !target.activeInHierarchy) return false;
            bool inFrame = Engine.s_inFrame;
            Engine.s_inFrame = true;
            try
            {
                SimulatePointerEnter(target, position);
                var d = new PointerEventData(current);
                var press = HandlerObject<IPointerDownHandler>(target);
                if (press != null) Execute<IPointerDownHandler>(press, h => h.OnPointerDown(d));
                else press = HandlerObject<IPointerClickHandler>(target);
                if (press == null) return false;
                Execute<IPointerUpHandler>(press, h => h.OnPointerUp(d));
                if (press == HandlerObject<IPointerClickHandler>(target)) Execute<IPointerClickHandler>(press, h => h.OnPointerClick(d));
                return true;
            }
            finally { Engine.s_inFrame = inFrame; }
        }
    }
}
