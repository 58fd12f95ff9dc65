// Stand-in for Unity's UI and event system, not Unity: the members that the scripts and the example
// call; what the screen would show is printed.
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        string shown = "";
        Color tint;

        public string text
        {
            get => shown;
            set
            {
                shown = value;
                Console.WriteLine(gameObject.name + ": " + value);
            }
        }

        public Color color
        {
            get => tint;
            set
            {
                tint = value;
                Console.WriteLine(gameObject.name + " colour: " + value);
            }
        }
    }

    public struct Navigation
    {
        public Selectable selectOnDown;
    }

    public class Selectable : MonoBehaviour
    {
        public Navigation navigation;

        /// <summary>
        /// Always returns selectOnDown, unlike Unity, which returns it only in explicit navigation
        /// mode.
        /// </summary>
        public Selectable FindSelectableOnDown() => navigation.selectOnDown;
    }

    public class InputField : Selectable
    {
        string typed = "";
        public int characterLimit;

        public bool isFocused { get; internal set; }

        public string text
        {
            get => typed;
            set
            {
                typed = characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
                Console.WriteLine(gameObject.name + ": " + typed);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isFocused = true;
            Console.WriteLine("caret in " + gameObject.name);
        }
    }

    public class Scrollbar : Selectable
    {
        float position;

        public float value
        {
            get => position;
            set
            {
                position = Math.Clamp(value, 0f, 1f);
                Console.WriteLine(gameObject.name + ": " + position);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;

        public GameObject currentSelectedGameObject { get; private set; }

        void Awake()
        {
            current = this;
        }

        /// <summary>
        /// Sends no select or deselect events, unlike Unity; it only clears the old field's
        /// isFocused.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selected == currentSelectedGameObject)
                return;
            InputField field = currentSelectedGameObject?.GetComponent<InputField>();
            if (field != null)
                field.isFocused = false;
            currentSelectedGameObject = selected;
            Console.WriteLine("selected: " + selected?.name);
        }
    }
}
