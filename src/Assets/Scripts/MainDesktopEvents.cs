/*
 * Builds and runs a desktop-style UI on a UIDocument. It collects sibling components, adds a
 * taskbar icon strip, wires the fixed taskbar buttons to those components, and creates a hidden
 * settings menu and a notification stack. Other components open windows through
 * CreateDraggableElement, which clones a UXML tree, gives the window a taskbar button that brings
 * it to the front, makes it draggable and adds it to root. Toasts fade out on a coroutine, and
 * ShowDialog awaits a click on a templated dialog. The public methods read root, taskbarIcons or
 * notificationsContainer, so OnEnable must complete first.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Firebase.Database;
using System.Threading.Tasks;
using System.Collections;
using System;

public class MainDesktopEvents : MonoBehaviour
{
    private VisualElement root;
    private VisualElement taskbarIcons;
    private VisualElement settingsMenu;
    /// <summary>
    /// Only OpenSettingsMenu and CloseSettingsMenu change this, so the toggle and the outside-click
    /// handler always see the same visibility.
    /// </summary>
    private bool isSettingsMenuOpen = false;
    private InventoryScript inventoryScript;
    private MapScript mapScript;
    private StatsScript statsScript;
    private EquipmentScript equipmentScript;
    private VisualElement notificationsContainer;
    private VotingManager votingManager;

    /// <summary>
    /// Each lookup returns at the first missing component, which leaves root null and skips all UI
    /// setup below. InitializeTaskbar runs before the other steps because it creates taskbarIcons,
    /// and every window made later by CreateDraggableElement adds its icon there.
    /// </summary>
    private void OnEnable()
    {
        UIDocument uiDocument = GetComponent<UIDocument>();
        if (uiDocument == null)
        {
            Debug.LogError("UIDocument is not assigned!");
            return;
        }

        inventoryScript = GetComponent<InventoryScript>();
        if (inventoryScript == null)
        {
            Debug.LogError("InventoryScript is not assigned!");
            return;
        }

        mapScript = GetComponent<MapScript>();
        if (mapScript == null)
        {
            Debug.LogError("MapScript is not assigned!");
            return;
        }

        statsScript = GetComponent<StatsScript>();
        if (statsScript == null)
        {
            Debug.LogError("StatsScript is not assigned!");
            return;
        }

        equipmentScript = GetComponent<EquipmentScript>();
        if (equipmentScript == null)
        {
            Debug.LogError("EquipmentScript is not assigned!");
            return;
        }
        votingManager = GetComponent<VotingManager>();
        if (votingManager == null)
        {
            Debug.LogError("VotingManger is not assigned!");
            return;
        }

        root = uiDocument.rootVisualElement;
        InitializeTaskbar();
        InitializeButtons();
        InitializeSettingsMenu();
        InitializeNotifications();
    }

    private void InitializeNotifications()
    {
        notificationsContainer = new VisualElement
        {
            name = "NotificationsContainer"
        };
        // Pinned 20 pixels from the bottom-right corner of root, with a fixed 300-pixel width;
        // toasts stack top to bottom in the order they are added.
        notificationsContainer.style.position = Position.Absolute;
        notificationsContainer.style.bottom = 20;
        notificationsContainer.style.right = 20;
        notificationsContainer.style.flexDirection = FlexDirection.Column;
        notificationsContainer.style.width = 300;
        root.Add(notificationsContainer);
    }
    /// <summary>
    /// Returns quietly if OnEnable has not created the container. Each call adds a new toast tinted
    /// by type, with wrapping white text, and starts a coroutine on this component that removes it
    /// after 3 seconds.
    /// </summary>
    public void ShowNotification(string message, NotificationType type = NotificationType.Info)
    {
        if (notificationsContainer == null)
        {
            return;
        }
        VisualElement notification = new VisualElement();
        notification.style.backgroundColor = GetNotificationColor(type);
        notification.style.paddingTop = 10;
        notification.style.paddingBottom = 10;
        notification.style.paddingLeft = 10;
        notification.style.paddingRight = 10;
        notification.style.marginBottom = 10;
        notification.style.borderTopLeftRadius = 5;
        notification.style.borderTopRightRadius = 5;
        notification.style.borderBottomLeftRadius = 5;
        notification.style.borderBottomRightRadius = 5;
        notification.style.opacity = 1f;

        Label label = new Label(message);
        label.style.color = Color.white;
        label.style.whiteSpace = WhiteSpace.Normal;
        notification.Add(label);

        notificationsContainer.Add(notification);
        StartCoroutine(RemoveNotificationAfterDelay(notification, 3f));
    }

    /// <summary>
    /// Alpha is 0.9 for every type, so toasts stay slightly see-through; any value not listed falls
    /// through to the blue Info color.
    /// </summary>
    private Color GetNotificationColor(NotificationType type)
    {
        switch (type)
        {
            case NotificationType.Success:
                return new Color(0.2f, 0.7f, 0.2f, 0.9f);
            case NotificationType.Error:
                return new Color(0.7f, 0.2f, 0.2f, 0.9f);
            case NotificationType.Warning:
                return new Color(0.7f, 0.7f, 0.2f, 0.9f);
            case NotificationType.Info:
            default:
                return new Color(0.2f, 0.2f, 0.7f, 0.9f);
        }
    }

    /// <summary>
    /// Keeps the toast fully opaque for delay minus 0.5 seconds, then fades it linearly over the
    /// last half second and removes it. With delay 3, the fade starts at 2.5 s; 0.25 s into the
    /// fade, t is 0.5 and opacity is 0.5.
    /// </summary>
    private IEnumerator RemoveNotificationAfterDelay(VisualElement notification, float delay)
    {
        yield return new WaitForSeconds(delay - 0.5f);
        float startTime = Time.time;
        float duration = 0.5f;
        while (Time.time - startTime < duration)
        {
            float t = (Time.time - startTime) / duration;
            notification.style.opacity = 1f - t;
            yield return null;
        }
        // The loop ends before opacity reaches zero, so this removal is what finally hides the
        // toast.
        if (notificationsContainer != null && notification != null)
        {
            notificationsContainer.Remove(notification);
        }
    }

    /// <summary>
    /// The strip goes inside the UXML element named taskbar; if that element is missing,
    /// taskbarIcons stays null, and every later icon addition depends on it.
    /// </summary>
    private void InitializeTaskbar()
    {
        VisualElement taskbar = root.Q<VisualElement>("taskbar");

        if (taskbar == null)
        {
            Debug.LogError("'Taskbar' not found in the UXML!");
            return;
        }

        taskbarIcons = new VisualElement { name = "TaskbarIcons" };
        taskbarIcons.style.flexDirection = FlexDirection.Row;
        taskbarIcons.style.justifyContent = Justify.FlexStart;
        taskbarIcons.style.alignItems = Align.Center;
        taskbarIcons.style.flexGrow = 1;
        taskbarIcons.style.marginLeft = 100;
        taskbar.Add(taskbarIcons);
    }

    /// <summary>
    /// A missing button logs and returns, so the buttons after it in this order are left unwired.
    /// </summary>
    private void InitializeButtons()
    {
        Button mapButton = root.Q<Button>("Map");
        if (mapButton == null)
        {
            Debug.LogError("'Map' button not found!");
            return;
        }
        mapButton.clicked += () => mapScript.OpenMapTab();

        Button inventoryButton = root.Q<Button>("Inventory");
        if (inventoryButton == null)
        {
            Debug.LogError("'Inventory' button not found!");
            return;
        }
        inventoryButton.clicked += () => { inventoryScript.OpenInventoryTab(); };

        Button statsButton = root.Q<Button>("Stats");
        if (statsButton == null)
        {
            Debug.LogError("'Stats' button not found!");
            return;
        }
        statsButton.clicked += () => { statsScript.OpenStatsTab(); };

        Button equipmentButton = root.Q<Button>("Equipment");
        if (equipmentButton == null)
        {
            Debug.LogError("'Equipment' button not found!");
            return;
        }
        equipmentButton.clicked += () => { equipmentScript.OpenEquipmentTab(); };

        Button voteButton = root.Q<Button>("OpenVoteMenu");
        if (voteButton == null)
        {
            Debug.LogError("'Vote' button not found!");
            return;
        }
        voteButton.clicked += () => { votingManager.OpenVoteWindow(); };
    }

    /// <summary>
    /// Every window starts at left 100, top 100 with the given size, so several windows open
    /// stacked on the same spot. MakeDraggable reads and updates the inline left and top values set
    /// here. iconName becomes the taskbar button's name, and callers pass that name to
    /// RemoveTaskbarIcon when they close the window.
    /// </summary>
    public VisualElement CreateDraggableElement(VisualTreeAsset visualTree, string iconName, string iconText, float width, float height)
    {
        TemplateContainer draggableElement = visualTree.CloneTree();
        draggableElement.style.width = width;
        draggableElement.style.height = height;
        draggableElement.style.position = Position.Absolute;
        draggableElement.style.top = 100;
        draggableElement.style.left = 100;
        AddTaskbarIcon(iconName, iconText, draggableElement);
        MakeDraggable(draggableElement);
        root.Add(draggableElement);
        return draggableElement;
    }

    private void AddTaskbarIcon(string iconName, string iconText, VisualElement element)
    {
        Button taskbarIcon = new Button { text = iconText, name = iconName };
        taskbarIcon.style.width = 75;
        taskbarIcon.style.height = 50;
        taskbarIcon.style.marginLeft = 5;
        taskbarIcon.style.marginRight = 5;
        taskbarIcon.clicked += () => { element.BringToFront(); };
        taskbarIcons.Add(taskbarIcon);
    }

    /// <summary>
    /// Q returns the first button with that name, so each call removes at most one icon; an unknown
    /// name does nothing.
    /// </summary>
    public void RemoveTaskbarIcon(string iconName)
    {
        Button iconToRemove = taskbarIcons.Q<Button>(iconName);
        if (iconToRemove != null)
        {
            taskbarIcons.Remove(iconToRemove);
        }
    }

    /// <summary>
    /// offset and isDragging are captured by the three callbacks, so each window keeps its own drag
    /// state.
    /// </summary>
    private void MakeDraggable(VisualElement element)
    {
        Vector2 offset = Vector2.zero;
        bool isDragging = false;

        element.RegisterCallback<PointerDownEvent>((evt) =>
        {
            if (evt.button == 0)
            {
                isDragging = true;
                offset = new Vector2(evt.localPosition.x, evt.localPosition.y);
                // Capturing the pointer keeps move and up events arriving at this element even
                // when the cursor moves faster than the window.
                element.CapturePointer(evt.pointerId);
            }
        });

        element.RegisterCallback<PointerUpEvent>((evt) =>
        {
            if (evt.button == 0)
            {
                isDragging = false;
                element.ReleasePointer(evt.pointerId);
            }
        });

        element.RegisterCallback<PointerMoveEvent>((evt) =>
        {
            if (isDragging)
            {
                // localPosition is relative to the element, so subtracting the grab point gives
                // the pointer's movement since the element last moved. For example, with a grab at
                // (30,10) and a later move at (35,12), the window shifts by (5,2), so left goes
                // from 100 to 105. Both coordinates are then clamped to between 0 and the root
                // size minus the element size.
                Vector2 newPos = new Vector2(evt.localPosition.x, evt.localPosition.y) - offset;
                Rect rootRect = root.worldBound;
                Rect elementRect = element.worldBound;
                float newX = Mathf.Clamp(element.style.left.value.value + newPos.x, 0, rootRect.width - elementRect.width);
                float newY = Mathf.Clamp(element.style.top.value.value + newPos.y, 0, rootRect.height - elementRect.height);
                element.style.left = newX;
                element.style.top = newY;
            }
        });
    }

    public VisualElement Root => root;
    public VisualElement TaskbarIcons => taskbarIcons;

    private void InitializeSettingsMenu()
    {
        settingsMenu = new VisualElement
        {
            name = "SettingsMenu"
        };
        settingsMenu.style.position = Position.Absolute;
        settingsMenu.style.bottom = 75;
        settingsMenu.style.left = 0;
        settingsMenu.style.width = 200;
        settingsMenu.style.backgroundColor = new StyleColor(new Color(0.2f, 0.2f, 0.2f, 0.95f));
        settingsMenu.style.borderTopLeftRadius = 5;
        settingsMenu.style.borderTopRightRadius = 5;
        settingsMenu.style.borderBottomLeftRadius = 5;
        settingsMenu.style.borderBottomRightRadius = 5;
        // Starts hidden; the Settings button shows it and hides it again.
        settingsMenu.style.display = DisplayStyle.None;

        var exitButton = new Button(() => ExitGame())
        {
            text = "OYUNDAN ÇIK"
        };
        exitButton.style.height = 40;
        exitButton.style.marginTop = 10;
        exitButton.style.marginRight = 10;
        exitButton.style.marginBottom = 10;
        exitButton.style.marginLeft = 10;
        settingsMenu.Add(exitButton);

        root.Add(settingsMenu);

        Button settingsButton = root.Q<Button>("Settings");
        if (settingsButton == null)
        {
            Debug.LogError("'Settings' button not found!");
            return;
        }
        settingsButton.clicked += ToggleSettingsMenu;

        // Closes the open menu on any click in root, except a click on a Button, inside the menu,
        // or on the Settings button. Ignoring Button targets stops the click that toggles the menu
        // from also closing it.
        root.RegisterCallback<ClickEvent>((evt) =>
        {
            if (isSettingsMenuOpen && !(evt.target is Button))
            {
                Button settingsButton = root.Q<Button>("Settings");
                if (!settingsMenu.Contains(evt.target as VisualElement) && evt.target != settingsButton)
                {
                    CloseSettingsMenu();
                }
            }
        });
    }

    /// <summary>
    /// Application.Quit has no effect inside the Unity Editor, so there the log line is the only
    /// visible result.
    /// </summary>
    private void ExitGame()
    {
        Debug.Log("Exiting game...");
        Application.Quit();
    }

    private void ToggleSettingsMenu()
    {
        if (isSettingsMenuOpen)
        {
            CloseSettingsMenu();
        }
        else
        {
            OpenSettingsMenu();
        }
    }

    private void OpenSettingsMenu()
    {
        settingsMenu.style.display = DisplayStyle.Flex;
        isSettingsMenuOpen = true;
    }

    private void CloseSettingsMenu()
    {
        settingsMenu.style.display = DisplayStyle.None;
        isSettingsMenuOpen = false;
    }

    /// <summary>
    /// Loads the DialogBox template on each call, fills in its texts, and loops with Task.Yield
    /// until a button handler sets result. Confirm returns true and cancel returns false, and each
    /// handler removes the dialog first. When cancelText is null, the cancel button is hidden and
    /// the only possible result is true.
    /// </summary>
    public async Task<bool> ShowDialog(string title, string message, string confirmText, string cancelText = null)
    {
        var dialogBoxAsset = Resources.Load<VisualTreeAsset>("UI/DialogBox");
        var dialog = dialogBoxAsset.Instantiate();
        Root.Add(dialog);

        var titleLabel = dialog.Q<Label>("DialogTitle");
        var messageLabel = dialog.Q<Label>("DialogMessage");
        var confirmButton = dialog.Q<Button>("ConfirmButton");
        var cancelButton = dialog.Q<Button>("CancelButton");

        titleLabel.text = title;
        messageLabel.text = message;
        confirmButton.text = confirmText;

        bool? result = null;

        confirmButton.clicked += () => {
            result = true;
            Root.Remove(dialog);
        };

        if (cancelText != null)
        {
            cancelButton.style.display = DisplayStyle.Flex;
            cancelButton.text = cancelText;
            cancelButton.clicked += () => {
                result = false;
                Root.Remove(dialog);
            };
        }
        else
        {
            cancelButton.style.display = DisplayStyle.None;
        }

        while (result == null)
        {
            await Task.Yield();
        }

        return result.Value;
    }
}
