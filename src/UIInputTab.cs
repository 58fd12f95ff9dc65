using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIInputTab : MonoBehaviour
{

    EventSystem system;

    // Use this for initialization
    void Start()
    {
        // Taken once at Start, so an EventSystem must already be active then.
        system = EventSystem.current;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            GameObject current = system.currentSelectedGameObject;
            Selectable selected = current != null ? current.GetComponent<Selectable>() : null;
            Selectable next = selected != null ? selected.FindSelectableOnDown() : null;

            if (next != null)
            {

                // Only the next element in downward navigation is used, so Tab order follows each
                // control's vertical navigation links.
                InputField inputfield = next.GetComponent<InputField>();
                if (inputfield != null)
                    inputfield.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(system));  //if it's an input field, also set the text caret

                system.SetSelectedGameObject(next.gameObject, new UnityEngine.EventSystems.BaseEventData(system));
            }
        }
    }
}
