/*
 * Opens a single map window through MainDesktopEvents.CreateDraggableElement. It wires the map's
 * buttons to open event, enemy and NPC windows, and hands shop opening to the ShopScript
 * component. Each window is kept in a field that blocks a second copy until its close button
 * removes it from root, drops its taskbar icon and clears the field. Closing the map also closes
 * any of those windows that are still open. OnEnable must find MainDesktopEvents on the same
 * GameObject before any window opens.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class MapScript : MonoBehaviour
{
    [SerializeField] private string mapUxmlFilePath = "UI/MapTab";
    [SerializeField] private string eventTabPath = "UI/EventTab";
    [SerializeField] private string enemyTabPath = "UI/EnemyTab";
    [SerializeField] private string shopTabPath = "UI/ShopTab";
    [SerializeField] private string npcTabPath = "UI/NPCTab";
    
    private VisualElement mapTab;
    private MainDesktopEvents mainDesktop;
    private VisualElement characterIcon;
    private VisualElement currentNode;

    private VisualElement eventTab;
    private VisualElement enemyTab;
    private VisualElement shopTab;
    private VisualElement npcTab;

    private void OnEnable()
    {
        mainDesktop = GetComponent<MainDesktopEvents>();
        if (mainDesktop == null)
        {
            Debug.LogError("MainDesktopEvents component not found!");
            return;
        }
    }

    /// <summary>
    /// Returns at once while a map is open, so repeated taskbar clicks do not stack maps;
    /// CloseMapTab clears mapTab, which allows a new map.
    /// </summary>
    public void OpenMapTab()
    {
        if (mapTab != null)
        {
            return;
        }

        var visualTreeAsset = Resources.Load<VisualTreeAsset>(mapUxmlFilePath);
        if (visualTreeAsset == null)
        {
            Debug.LogError("UXML file not found: " + mapUxmlFilePath);
            return;
        }

        // TabContentIcon is the taskbar icon name that CloseMapTab removes, so the two strings
        // must match.
        mapTab = mainDesktop.CreateDraggableElement(visualTreeAsset, "TabContentIcon", "Harita", 800, 600);
        Debug.Log("Map Tab created");

        SetupAllButtons();
    }

    /// <summary>
    /// Runs once for each newly created map on a freshly cloned tree, so each button gets exactly
    /// one handler. A missing button only logs, and the remaining buttons are still wired.
    /// </summary>
    private void SetupAllButtons()
    {
        Debug.Log("Setting up buttons...");
        
        Button eventButton = mapTab.Q<Button>("Event");
        if (eventButton != null)
        {
            Debug.Log("Event button found");
            eventButton.clicked += () => { 
                Debug.Log("Event button clicked");
                OpenEventTab(); 
            };
        }
        else
        {
            Debug.LogError("Event button not found!");
        }

        Button enemyButton = mapTab.Q<Button>("Enemy");
        if (enemyButton != null)
        {
            Debug.Log("Enemy button found");
            enemyButton.clicked += () => { 
                Debug.Log("Enemy button clicked");
                OpenEnemyTab(); 
            };
        }
        else
        {
            Debug.LogError("Enemy button not found!");
        }

        Button shopButton = mapTab.Q<Button>("Shop");
        if (shopButton != null)
        {
            Debug.Log("Shop button found");
            shopButton.clicked += () => { 
                Debug.Log("Shop button clicked");
                OpenShopTab(); 
            };
        }
        else
        {
            Debug.LogError("Shop button not found!");
        }

        Button npcButton = mapTab.Q<Button>("NPC");
        if (npcButton != null)
        {
            Debug.Log("NPC button found");
            npcButton.clicked += () => { 
                Debug.Log("NPC button clicked");
                OpenNPCTab(); 
            };
        }
        else
        {
            Debug.LogError("NPC button not found!");
        }

        Button closeButton = mapTab.Q<Button>("CloseButton");
        if (closeButton != null)
        {
            Debug.Log("Close button found");
            closeButton.clicked += CloseMapTab;
        }
        else
        {
            Debug.LogError("Close button not found!");
        }
    }

    private void OpenEventTab()
    {
        Debug.Log("Opening Event Tab");
        if (eventTab != null) return;
        eventTab = CreateTab(eventTabPath, "Event", "EventTab");
    }

    private void OpenEnemyTab()
    {
        Debug.Log("Opening Enemy Tab");
        if (enemyTab != null) return;
        enemyTab = CreateTab(enemyTabPath, "Enemy", "EnemyTab");
    }

    private void OpenShopTab()
    {
        Debug.Log("Opening Shop Tab");
        if (shopTab != null) return;
        // Shop opening is handed to the ShopScript on the same GameObject instead of going through
        // CreateTab.
        GetComponent<ShopScript>().OpenShopTab();
    }

    private void OpenNPCTab()
    {
        Debug.Log("Opening NPC Tab");
        if (npcTab != null) return;
        npcTab = CreateTab(npcTabPath, "NPC", "NPCTab");
    }

    /// <summary>
    /// tabName is both the taskbar icon name and the key that CloseSpecificTab switches on, so it
    /// must match one of its case labels for the field to be cleared. A missing asset returns null,
    /// which leaves the field null, so the next click tries again.
    /// </summary>
    private VisualElement CreateTab(string path, string title, string tabName)
    {
        Debug.Log("Creating tab: " + tabName);
        var visualTreeAsset = Resources.Load<VisualTreeAsset>(path);
        if (visualTreeAsset == null)
        {
            Debug.LogError("UXML file not found: " + path);
            return null;
        }

        var tab = mainDesktop.CreateDraggableElement(visualTreeAsset, tabName, title, 500, 500);

        if (tab != null)
        {
            Button closeButton = tab.Q<Button>("CloseButton");
            if (closeButton != null)
            {
                // The lambda captures this tab and its name, so each window's close button closes
                // only that window.
                closeButton.clicked += () => { CloseSpecificTab(tabName, tab); };
            }
        }

        return tab;
    }

    /// <summary>
    /// An unknown name still removes the window and its icon, but clears no field.
    /// </summary>
    private void CloseSpecificTab(string tabName, VisualElement tab)
    {
        Debug.Log("Closing tab: " + tabName);
        if (tab != null)
        {
            mainDesktop.Root.Remove(tab);
            mainDesktop.RemoveTaskbarIcon(tabName);
            switch (tabName)
            {
                case "EventTab":
                    eventTab = null;
                    break;
                case "EnemyTab":
                    enemyTab = null;
                    break;
                case "ShopTab":
                    shopTab = null;
                    break;
                case "NPCTab":
                    npcTab = null;
                    break;
            }
        }
    }

    private void CloseMapTab()
    {
        Debug.Log("Closing Map Tab");
        if (mapTab != null)
        {
            mainDesktop.Root.Remove(mapTab);
            mainDesktop.RemoveTaskbarIcon("TabContentIcon");
            // mapTab is cleared before the child windows close, and each CloseSpecificTab call
            // clears its own field, so afterwards every Open method can create its window again.
            mapTab = null;

            if (eventTab != null) CloseSpecificTab("EventTab", eventTab);
            if (enemyTab != null) CloseSpecificTab("EnemyTab", enemyTab);
            if (shopTab != null) CloseSpecificTab("ShopTab", shopTab);
            if (npcTab != null) CloseSpecificTab("NPCTab", npcTab);
        }
    }
}
