/*
 * Manages a single event window on the desktop: OpenEventTab does nothing if one is already open,
 * otherwise loads the UXML from Resources, has MainDesktopEvents create a draggable element
 * registered under the taskbar icon id "EventTabIcon", and wires both "Close" and "CloseButton" to
 * CloseEventTab.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class EventScript : MonoBehaviour
{
    [SerializeField] private string eventUxmlFilePath = "UI/EventTab";
    private VisualElement eventTab;
    private MainDesktopEvents mainDesktop;

    private void OnEnable()
    {
        // The MainDesktopEvents component must sit on the same GameObject, because OpenEventTab
        // and CloseEventTab use this reference without a null check.
        mainDesktop = GetComponent<MainDesktopEvents>();

        if (mainDesktop == null)
        {
            Debug.LogError("MainDesktopEvents component not found!");
            return;
        }

    }

    public void OpenEventTab()
    {
        if (eventTab != null)
        {
            return;
        }

        VisualTreeAsset visualTree = Resources.Load<VisualTreeAsset>(eventUxmlFilePath);

        if (visualTree == null)
        {
            Debug.LogError($"UXML file not found: {eventUxmlFilePath}");
            return;
        }

        eventTab = mainDesktop.CreateDraggableElement(
            visualTree,
            "EventTabIcon",
            "Event",
            500f,
            500f
        );

        SetupCloseButton(eventTab, "Close", () => CloseEventTab());
        SetupCloseButton(eventTab, "CloseButton", () => CloseEventTab());
    }

    private void CloseEventTab()
    {
        if (eventTab != null)
        {
            mainDesktop.Root.Remove(eventTab);
            mainDesktop.RemoveTaskbarIcon("EventTabIcon");
            // Resetting to null allows the next OpenEventTab call to rebuild the window.
            eventTab = null;
        }
    }

    private void SetupCloseButton(VisualElement element, string buttonName, System.Action closeAction)
    {
        Button closeButton = element.Q<Button>(buttonName);
        if (closeButton != null)
        {
            closeButton.clicked += closeAction;
        }
    }
}
