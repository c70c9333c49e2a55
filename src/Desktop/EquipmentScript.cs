/*
 * Shows the equipped helmet, armor, weapon and boots names for the current character in a
 * draggable desktop window. Opening the tab clones the UXML, caches the four name labels, fetches
 * the items through WebRequestManager.GetEquippedItems and then styles the slot elements. While
 * the component is enabled it also listens for EventManager.OnInventoryUpdated and reloads the
 * items, but only while the tab is open, since LoadEquippedItems returns at once when equipmentTab
 * is null. The character id comes from the "CurrentCharacterId" PlayerPrefs key written at login.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

public class EquipmentScript : MonoBehaviour
{
    [SerializeField] private string equipmentUxmlFilePath = "UI/EquipmentTab";
    private VisualElement equipmentTab;
    private MainDesktopEvents mainDesktop;
    private Label helmetNameLabel;
    private Label armorNameLabel;
    private Label weaponNameLabel;
    private Label bootsNameLabel;

    private void OnEnable()
    {
        mainDesktop = GetComponent<MainDesktopEvents>();

        if (mainDesktop == null)
        {
            Debug.LogError("MainDesktopEvents component not found!");
            return;
        }

        EventManager.Instance.OnInventoryUpdated += HandleInventoryUpdated;
    }

    private void OnDisable()
    {
        EventManager.Instance.OnInventoryUpdated -= HandleInventoryUpdated;
    }

    private void HandleInventoryUpdated()
    {
        // The returned task is discarded, so the event handler does not wait for the reload and
        // the result is shown whenever the request completes.
        _ = LoadEquippedItems();
    }

    public async void OpenEquipmentTab()
    {
        if (equipmentTab != null) return;

        VisualTreeAsset visualTree = Resources.Load<VisualTreeAsset>(equipmentUxmlFilePath);
        if (visualTree == null)
        {
            Debug.LogError($"UXML file not found: {equipmentUxmlFilePath}");
            return;
        }

        equipmentTab = mainDesktop.CreateDraggableElement(
            visualTree,
            "EquipmentTabIcon",
            "Ekipman",
            400f,
            450f 
        );

        // Labels are looked up once per opening, and UpdateEquipmentDisplay writes into these
        // cached references.
        helmetNameLabel = equipmentTab.Q<Label>("helmet-name");
        armorNameLabel = equipmentTab.Q<Label>("armor-name");
        weaponNameLabel = equipmentTab.Q<Label>("weapon-name");
        bootsNameLabel = equipmentTab.Q<Label>("boots-name");

        SetupCloseButton(equipmentTab, "Close", () => CloseEquipmentTab());

        // AddSlotStyles runs only after the fetch finishes; if the tab was closed in the meantime,
        // equipmentTab is null and the styling is skipped.
        await LoadEquippedItems();
        AddSlotStyles();
    }

    public async Task LoadEquippedItems()
    {
        if (equipmentTab == null) return;

        int characterId = PlayerPrefs.GetInt("CurrentCharacterId", -1);
        // -1 is the default that GetInt returns when no character id has been stored, meaning no
        // login has completed.
        if (characterId == -1)
        {
            mainDesktop.ShowNotification("Karakter bilgisi bulunamadı!", NotificationType.Error);
            return;
        }

        var (success, items) = await WebRequestManager.Instance.GetEquippedItems(characterId);
        if (success && items != null)
        {
            UpdateEquipmentDisplay(items);
        }
        else
        {
            mainDesktop.ShowNotification("Ekipman bilgileri yüklenemedi!", NotificationType.Error);
        }
    }

    private void UpdateEquipmentDisplay(WebRequestManager.EquippedItems items)
    {
        // A null name leaves the label's current text unchanged, so an emptied slot keeps whatever
        // the UXML or an earlier load put there.
        if (items.helmet_name != null)
        {
            helmetNameLabel.text = items.helmet_name;
        }

        if (items.armor_name != null)
        {
            armorNameLabel.text = items.armor_name;
        }

        if (items.weapon_name != null)
        {
            weaponNameLabel.text = items.weapon_name;
        }

        if (items.boots_name != null)
        {
            bootsNameLabel.text = items.boots_name;
        }
    }

    private void AddSlotStyles()
    {
        if (equipmentTab == null) return;

        var slotsContainer = equipmentTab.Q<VisualElement>("equipment-slots");

        foreach (var slot in slotsContainer.Children())
        {
            // Each direct child of "equipment-slots" gets a dark grey background at 80% opacity, a
            // 10px bottom margin, 10px padding on all sides and 5px rounded corners.
            slot.style.backgroundColor = new Color(0.2f, 0.2f, 0.2f, 0.8f);
            slot.style.marginBottom = 10;
            slot.style.paddingTop = 10;
            slot.style.paddingBottom = 10;
            slot.style.paddingLeft = 10;
            slot.style.paddingRight = 10;
            slot.style.borderTopLeftRadius = 5;
            slot.style.borderTopRightRadius = 5;
            slot.style.borderBottomLeftRadius = 5;
            slot.style.borderBottomRightRadius = 5;
        }
    }

    private void CloseEquipmentTab()
    {
        if (equipmentTab != null)
        {
            mainDesktop.Root.Remove(equipmentTab);
            mainDesktop.RemoveTaskbarIcon("EquipmentTabIcon");
            equipmentTab = null;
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
