/*
 * Opens and closes a single NPC window on the shared desktop. OpenNPCTab loads the layout from
 * Resources, asks MainDesktopEvents for a draggable window with a taskbar icon, and wires its
 * close buttons. CloseNPCTab removes both the window and the icon, and npcTab is null whenever no
 * window is open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Firebase.Database;
using UnityEngine.Networking;

public class NPCScript : MonoBehaviour
{
    [SerializeField]
    private string npcUxmlFilePath = "UI/NPCTab";
    /// <summary>
    /// While this is non-null, OpenNPCTab returns early, so repeated opens never stack windows.
    /// </summary>
    private VisualElement npcTab;
    private MainDesktopEvents mainDesktop;

    void OnEnable()
    {
        mainDesktop = GetComponent<MainDesktopEvents>();
        if (mainDesktop == null)
        {
            Debug.LogError("MainDesktopEvents component not found!");
            return;
        }
    }

    public void OpenNPCTab()
    {
        if (npcTab != null)
        {
            return;
        }

        VisualTreeAsset npcUxmlFile = Resources.Load<VisualTreeAsset>(npcUxmlFilePath);
        if (npcUxmlFile == null)
        {
            Debug.LogError("UXML file not found: " + npcUxmlFilePath);
            return;
        }

        npcTab = mainDesktop.CreateDraggableElement(npcUxmlFile, "NPCTabIcon", "NPC", 500, 500);
        SetupCloseButton(npcTab, "Close", () => CloseNPCTab());
        // Both names are tried, and SetupCloseButton skips a name the layout lacks.
        SetupCloseButton(npcTab, "CloseButton", () => CloseNPCTab());
    }

    void CloseNPCTab()
    {
        if (npcTab != null)
        {
            mainDesktop.Root.Remove(npcTab);
            mainDesktop.RemoveTaskbarIcon("NPCTabIcon");
            // Clearing the field lets the next OpenNPCTab build a fresh window.
            npcTab = null;
        }
    }

    private void SetupCloseButton(VisualElement element, string buttonName, Action closeAction)
    {
        var closeButton = element.Q<Button>(buttonName);
        if (closeButton != null)
        {
            closeButton.clicked += () => closeAction();
        }
    }
}
