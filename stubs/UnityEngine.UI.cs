// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems) and the
// UI Extensions' UILineRenderer (UnityEngine.UI.Extensions): the members the game's scripts call,
// kept as plain state. Nothing is drawn or laid out; buttons are clicked by invoking onClick.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke()
        {
            foreach (UnityAction listener in listeners.ToArray()) listener();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
    }

    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerDownHandler> pointerDownHandler
        {
            get { return (handler, eventData) => handler.OnPointerDown((PointerEventData)eventData); }
        }

        /// <summary>Runs the event on the first object, from root up through its parents, that handles it.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (Transform t = root.transform; t != null; t = t.parent)
            {
                bool handled = false;
                foreach (Component component in t.gameObject.components.ToArray())
                {
                    Behaviour behaviour = component as Behaviour;
                    if (component is T && behaviour != null && behaviour.isActiveAndEnabled)
                    {
                        callbackFunction((T)(object)component, eventData);
                        handled = true;
                    }
                }
                if (handled) return t.gameObject;
            }
            return null;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        static Material defaultMaterial;

        public Color color = Color.white;
        Material assignedMaterial;

        public Material material
        {
            get
            {
                if (assignedMaterial != null) return assignedMaterial;
                if (defaultMaterial == null) defaultMaterial = new Material(null);
                return defaultMaterial;
            }
            set { assignedMaterial = value; }
        }

        public RectTransform rectTransform
        {
            get { return (RectTransform)transform; }
        }

        /// <summary>
        /// Does nothing here, while Unity's SetAllDirty marks the graphic's layout, vertices and
        /// material for rebuild.
        /// </summary>
        public virtual void SetAllDirty()
        {
        }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;

        /// <summary>
        /// Returns the sprite's raw pixel height, while Unity divides it by the image's
        /// pixels-per-unit.
        /// </summary>
        public float preferredHeight
        {
            get { return sprite == null ? 0f : sprite.rect.height; }
        }
    }

    public class RawImage : MaskableGraphic
    {
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;

        /// <summary>Interactable itself and in every CanvasGroup above it.</summary>
        public bool IsInteractable()
        {
            if (!interactable) return false;
            // Every parent is checked, unlike Unity, which stops climbing at a CanvasGroup set to
            // ignore parent groups.
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (Component component in t.gameObject.components)
                {
                    CanvasGroup group = component as CanvasGroup;
                    if (group != null && !group.destroyed && group.enabled && !group.interactable) return false;
                }
            }
            return true;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        /// <summary>
        /// A plain field, while Unity clamps the value to the slider's range and fires
        /// onValueChanged when it changes.
        /// </summary>
        public float value;
    }

    public class ScrollRect : UIBehaviour
    {
        public bool vertical = true;
        public Vector2 normalizedPosition;

        /// <summary>
        /// Reads and writes only the stored y, unlike Unity, which derives it from the content and
        /// viewport bounds and moves the content when it is set.
        /// </summary>
        public float verticalNormalizedPosition
        {
            get { return normalizedPosition.y; }
            set { normalizedPosition = new Vector2(normalizedPosition.x, value); }
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth = -1f;
        public float preferredHeight = -1f;
        public float flexibleWidth = -1f;
        public float flexibleHeight = -1f;
        public bool ignoreLayout;
    }

    public class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
    }

    public class VerticalLayoutGroup : LayoutGroup
    {
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution = new Vector2(800f, 600f);
    }
}

namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        public Vector2[] Points = new Vector2[0];
    }
}
