// Stand-in for Unity's UI and event system (not the engine): each graphic is a rectangle of `size`
// pixels centred on its position on the 800 x 600 screen.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public Vector2 size;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public UnityEvent onClick = new UnityEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [SerializeField] bool on;
        ToggleGroup toggleGroup;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public ToggleGroup group
        {
            get => toggleGroup;
            set
            {
                toggleGroup?.toggles.Remove(this);
                toggleGroup = value;
                value?.toggles.Add(this);
            }
        }

        /// <summary>Turning one on turns the others of its group off.</summary>
        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (value && group)
                    foreach (Toggle t in group.toggles.ToList())
                        if (t != this && t) t.isOn = false;
                onValueChanged.Invoke(value);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable) isOn = !isOn;
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
    }

    /// <summary>Lines up the active children from its position, `spacing` apart.</summary>
    public class LayoutGroup : MonoBehaviour
    {
        public Vector2 spacing;

        void LateUpdate()
        {
            int i = 0;
            foreach (Transform t in transform)
                if (t.gameObject.activeSelf) t.localPosition = new Vector3(spacing.x, spacing.y) * i++;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        /// <summary>
        /// EventSystem.current is a single instance made once here, unlike Unity, where it is the
        /// active EventSystem in the scene and can be null.
        /// </summary>
        public static EventSystem current { get; } = new EventSystem();

        /// <summary>The active graphics whose rectangle holds the point, topmost first, that no
        /// ICanvasRaycastFilter on them or above them refuses.</summary>
        public void RaycastAll(PointerEventData eventDataCurrentPosition, List<RaycastResult> raycastResults)
        {
            Vector2 p = eventDataCurrentPosition.position;
            foreach (UI.Graphic g in Object.FindObjectsOfType<UI.Graphic>().Reverse())
                if (Math.Abs(p.x - g.transform.position.x) * 2 <= g.size.x && Math.Abs(p.y - g.transform.position.y) * 2 <= g.size.y && Valid(g.transform, p))
                    raycastResults.Add(new RaycastResult { gameObject = g.gameObject });
        }

        static bool Valid(Transform t, Vector2 p) =>
            !t || t.gameObject.components.OfType<ICanvasRaycastFilter>().All(f => f.IsRaycastLocationValid(p, Camera.main)) && Valid(t.parent, p);
    }

    public class PointerEventData
    {
        public Vector2 position;
        /// <summary>
        /// The event system argument is ignored here, unlike Unity, which keeps it on the event
        /// data.
        /// </summary>
        public PointerEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    /// <summary>The begin-drag trigger: calls what the scene wires to it.</summary>
    public class EventTrigger : MonoBehaviour, IBeginDragHandler
    {
        public UnityEvent beginDrag = new UnityEvent();
        public void OnBeginDrag(PointerEventData eventData) => beginDrag.Invoke();
    }
}
