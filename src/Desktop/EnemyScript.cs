/*
 * Opens one enemy window on the shared desktop at a time: OpenEnemyTab loads a UXML asset from
 * Resources, asks the MainDesktopEvents component on the same GameObject to wrap it as a draggable
 * element with the taskbar icon id "EnemyTabIcon", and hooks its close buttons. Closing removes
 * the element and icon and clears the reference so the next open builds a fresh copy.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class EnemyScript : MonoBehaviour
{
    [SerializeField] private string enemyUxmlFilePath = "UI/EnemyTab";
    private VisualElement enemyTab;
    private MainDesktopEvents mainDesktop;

    private void OnEnable()
    {
        mainDesktop = GetComponent<MainDesktopEvents>();

        if (mainDesktop == null)
        {
            Debug.LogError("MainDesktopEvents component not found!");
            return;
        }
    }

    public void OpenEnemyTab()
    {
        if (enemyTab != null)
        {
            return;
        }

        VisualTreeAsset visualTree = Resources.Load<VisualTreeAsset>(enemyUxmlFilePath);

        if (visualTree == null)
        {
            Debug.LogError($"UXML file not found: {enemyUxmlFilePath}");
            return;
        }

        enemyTab = mainDesktop.CreateDraggableElement(
            visualTree,
            "EnemyTabIcon",
            "Enemy",
            500f,
            500f
        );
        // Both "Close" and "CloseButton" are wired to the same close action, and SetupCloseButton
        // skips whichever one is absent.
        SetupCloseButton(enemyTab, "Close", () => CloseEnemyTab());
        SetupCloseButton(enemyTab, "CloseButton", () => CloseEnemyTab());
    }

    private void CloseEnemyTab()
    {
        if (enemyTab != null)
        {
            mainDesktop.Root.Remove(enemyTab);
            mainDesktop.RemoveTaskbarIcon("EnemyTabIcon");
            // Clearing the field is what lets OpenEnemyTab open the tab again.
            enemyTab = null;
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
