/*
 * Shows the player's inventory as a draggable nine-slot window, loads a clicked item's details
 * into a side panel, and sends use or equip requests for it. OpenInventoryTab builds the window
 * and wires the slots. LoadInventoryItems then fills them from WebRequestManager and records in
 * slotItems which item sits in each slot. A slot click looks up slotItems, requests the item's
 * full details and passes them to ShowItemDetails, which builds the panel, chooses the action
 * button by item type and starts a root-level pointer handler that closes the panel on an outside
 * click. Equipment and mail events reload the slots while the window is open.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;
using Firebase.Database;
using System;

public class InventoryScript : MonoBehaviour
{
    /// <summary>
    /// Both paths are Resources folder paths without a file extension, as Resources.Load expects.
    /// </summary>
    [SerializeField]
    private string inventoryUxmlFilePath = "UI/InventoryTab";
    [SerializeField]
    private string itemDetailsUxmlFilePath = "UI/ItemDetailsTab";

    /// <summary>
    /// Null whenever the inventory window is closed; OpenInventoryTab, OnInventoryChanged and
    /// CloseInventoryTab use it as the open flag.
    /// </summary>
    private VisualElement inventoryTab;
    /// <summary>
    /// Holds the one open details panel, or null; CloseDetailsWindow resets it.
    /// </summary>
    private VisualElement detailsWindow;
    private MainDesktopEvents mainDesktop;
    /// <summary>
    /// Slot buttons in order, filled by OpenInventoryTab; LoadInventoryItems needs this array to be
    /// set before it runs.
    /// </summary>
    private Button[] inventorySlots;
    /// <summary>
    /// Keys are slot indexes 0 to 8 that hold an item; empty slots have no entry, so clicking them
    /// does nothing.
    /// </summary>
    private Dictionary<int, WebRequestManager.InventoryItem> slotItems = new Dictionary<int, WebRequestManager.InventoryItem>();

    private void OnEnable()
    {
        mainDesktop = GetComponent<MainDesktopEvents>();
        // Without MainDesktopEvents on the same GameObject the method returns before subscribing;
        // OnDisable still unsubscribes, which C# allows for handlers that were never added.
        if (mainDesktop == null)
        {
            Debug.LogError("MainDesktopEvents component not found!");
            return;
        }

        // EventManager'a abone ol
        EventManager.Instance.OnEquipmentUpdated += OnInventoryChanged;
        EventManager.Instance.OnMailUpdated += OnInventoryChanged;
    }

    private void OnDisable()
    {
        // EventManager'dan abonelikten çýk
        EventManager.Instance.OnEquipmentUpdated -= OnInventoryChanged;
        EventManager.Instance.OnMailUpdated -= OnInventoryChanged;
    }

    private void OnInventoryChanged()
    {
        // Skips reloading while the window is closed, because the slot buttons belong to that
        // window.
        if (inventoryTab == null) return;
        // The returned task is discarded because an event handler cannot await it.
        _ = LoadInventoryItems();
    }

    public async void OpenInventoryTab()
    {
        // A second call while the window exists does nothing, so slot handlers are attached once
        // for each window instance.
        if (inventoryTab != null) return;

        // Load the UXML file
        var inventoryAsset = Resources.Load<VisualTreeAsset>(inventoryUxmlFilePath);
        if (inventoryAsset == null)
        {
            Debug.LogError($"UXML file not found: {inventoryUxmlFilePath}");
            return;
        }

        // Clone the UXML instead of modifying the original asset
        inventoryTab = mainDesktop.CreateDraggableElement(
            inventoryAsset,
            "InventoryTabIcon",
            "Envanter",
            400,
            450
        );

        SetupCloseButton(inventoryTab, "Close", CloseInventoryTab);

        // Envanter slotlarýný bul ve referanslarýný sakla
        inventorySlots = new Button[9]; // 9 slot için
        for (int i = 0; i < 9; i++)
        {
            // Looks up buttons named Slot1 to Slot9 in the cloned tree.
            inventorySlots[i] = inventoryTab.Q<Button>($"Slot{i + 1}");

            // Her slot için týklama olayý ekle
            int slotIndex = i; // Lambda için local variable
            // Each lambda captures its own copy; capturing i directly would make every slot report
            // 9 once the loop has finished.
            inventorySlots[i].clicked += () => OnSlotClicked(slotIndex);
        }

        await LoadInventoryItems();
    }

    private async Task LoadInventoryItems()
    {
        // -1 marks a missing login; PlayerPrefs returns this default when the key is absent.
        int userId = PlayerPrefs.GetInt("CurrentUserId", -1);
        if (userId == -1)
        {
            Debug.LogError("Kullanıcı ID'si bulunamadı!");
            return;
        }

        var (success, items) = await WebRequestManager.Instance.GetInventoryItems(userId);
        // On failure or a null list, the slots keep their previous text and mappings.
        if (success && items != null)
        {
            // Önce slotlarý temizle
            slotItems.Clear();
            // Every slot is blanked before filling, so items no longer returned disappear from the
            // window.
            foreach (var slot in inventorySlots)
            {
                slot.text = "";
            }

            // Eþyalarý slotlara yerleþtir
            for (int i = 0; i < items.Count && i < inventorySlots.Length; i++)
            {
                // Items past the ninth are not shown; for example 12 items fill slots 0 to 8,
                // while 3 items fill 0 to 2 and leave 3 to 8 blank and unmapped.
                inventorySlots[i].text = items[i].esya_adi;
                slotItems[i] = items[i]; // Slot indeksini eþyayla eþleþtir
            }
        }
        else
        {
            Debug.LogError("Envanter yüklenemedi.");
        }
    }

    private async void OnSlotClicked(int slotIndex)
    {
        // Slot'a ait eþya varsa detaylarý göster
        if (slotItems.TryGetValue(slotIndex, out var item))
        {
            // Uses the cached esya_id for a fresh server lookup; on failure no panel is shown and
            // nothing is logged.
            var (success, details) = await WebRequestManager.Instance.GetItemDetails(item.esya_id);
            if (success)
            {
                Debug.Log($"Alınan eşya detayları: Tür={details.esya_turu}, Ad={details.esya_adi}");
                ShowItemDetails(details);
            }
        }
    }

    /// <summary>
    /// Replaces any open panel with a new one added to the desktop root, fills its labels, then
    /// wires the action button and the outside-click handler; the inventory window must be open
    /// because the position is read from its bounds.
    /// </summary>
    private void ShowItemDetails(WebRequestManager.ItemDetails itemDetails)
    {
        // Mevcut detay penceresini kapat
        CloseDetailsWindow();

        // UXML'i yükle
        var detailsAsset = Resources.Load<VisualTreeAsset>(itemDetailsUxmlFilePath);
        if (detailsAsset == null)
        {
            Debug.LogError($"UXML file not found: {itemDetailsUxmlFilePath}");
            return;
        }

        // Detay penceresini klonla
        detailsWindow = detailsAsset.CloneTree();
        // Added to the desktop root rather than inside the inventory window, so its position is in
        // root coordinates.
        mainDesktop.Root.Add(detailsWindow);

        // Pozisyonu ayarla
        var inventoryBounds = inventoryTab.worldBound;
        // 400 matches the width passed to CreateDraggableElement, so the panel sits 10 px to the
        // right of the window; a window at x=100 puts the panel at left 510, with its top level
        // with the window's y.
        float width = 400;
        float detailsWindowWidth = 250;

        detailsWindow.style.position = Position.Absolute;
        detailsWindow.style.left = new StyleLength(inventoryBounds.x + width + 10);
        detailsWindow.style.top = new StyleLength(inventoryBounds.y);
        detailsWindow.style.width = new StyleLength(detailsWindowWidth);
        detailsWindow.style.backgroundColor = new StyleColor(new Color(0.24f, 0.37f, 0.34f));

        // Temel bilgileri doldur
        detailsWindow.Q<Label>("ItemName").text = itemDetails.esya_adi;
        detailsWindow.Q<Label>("ItemType").text = $"Tür: {itemDetails.esya_turu}";
        detailsWindow.Q<Label>("ItemRarity").text = $"Nadirlik: {itemDetails.nadirlik}";
        detailsWindow.Q<Label>("ItemLevel").text = $"Seviye Gereksinimi: {itemDetails.seviye_gereksinimi}";
        detailsWindow.Q<Label>("ItemDescription").text = itemDetails.aciklama;

        // Stats section'ý güncelle
        var statsHeader = detailsWindow.Q<Label>("StatsHeader");
        bool hasStats = false;

        // A bonus label is switched to Flex only when the bonus is non-zero; a zero bonus leaves
        // the label with whatever display the UXML gives it. Any shown bonus sets hasStats so the
        // header appears.
        if (itemDetails.can_bonusu != 0)
        {
            detailsWindow.Q<Label>("HealthBonus").text = $"Can: +{itemDetails.can_bonusu}";
            detailsWindow.Q<Label>("HealthBonus").style.display = DisplayStyle.Flex;
            hasStats = true;
        }

        if (itemDetails.mana_bonusu != 0)
        {
            detailsWindow.Q<Label>("ManaBonus").text = $"Mana: +{itemDetails.mana_bonusu}";
            detailsWindow.Q<Label>("ManaBonus").style.display = DisplayStyle.Flex;
            hasStats = true;
        }

        if (itemDetails.guc_bonusu != 0)
        {
            detailsWindow.Q<Label>("StrengthBonus").text = $"Güç: +{itemDetails.guc_bonusu}";
            detailsWindow.Q<Label>("StrengthBonus").style.display = DisplayStyle.Flex;
            hasStats = true;
        }

        if (itemDetails.ceviklik_bonusu != 0)
        {
            detailsWindow.Q<Label>("AgilityBonus").text = $"Çeviklik: +{itemDetails.ceviklik_bonusu}";
            detailsWindow.Q<Label>("AgilityBonus").style.display = DisplayStyle.Flex;
            hasStats = true;
        }

        if (itemDetails.dayaniklilik_bonusu != 0)
        {
            detailsWindow.Q<Label>("EnduranceBonus").text = $"Dayanıklılık: +{itemDetails.dayaniklilik_bonusu}";
            detailsWindow.Q<Label>("EnduranceBonus").style.display = DisplayStyle.Flex;
            hasStats = true;
        }

        if (itemDetails.zeka_bonusu != 0)
        {
            detailsWindow.Q<Label>("IntelligenceBonus").text = $"Zeka: +{itemDetails.zeka_bonusu}";
            detailsWindow.Q<Label>("IntelligenceBonus").style.display = DisplayStyle.Flex;
            hasStats = true;
        }

        // Eþyanýn bonus özelliði varsa baþlýðý göster
        statsHeader.style.display = hasStats ? DisplayStyle.Flex : DisplayStyle.None;

        // Action butonunu ayarla
        SetupActionButton(itemDetails);
        // Registered last, after the panel exists, since OnGlobalClick measures clicks against
        // detailsWindow.
        RegisterGlobalClickHandler();
    }

    /// <summary>
    /// Sets the button to use, equip or hidden from the item type; the handler captures
    /// itemDetails, and because the panel is recreated for each item, each button gets one handler.
    /// </summary>
    private void SetupActionButton(WebRequestManager.ItemDetails itemDetails)
    {
        var actionButton = detailsWindow.Q<Button>("ActionButton");
        if (actionButton == null) return;

        Debug.Log($"Eşya türü: {itemDetails.esya_turu}");

        // Lowercases, trims and maps ı, İ, ü and Ü to plain letters so the server's spelling
        // matches the cases; "Tüketilebilir" becomes "tuketilebilir" and "Zırh" becomes "zirh".
        // Other Turkish letters are not mapped, so a type containing them goes to default.
        string normalizedType = itemDetails.esya_turu
            .ToLower()
            .Trim()
            .Replace('ı', 'i')
            .Replace('İ', 'i')
            .Replace('ü', 'u')
            .Replace('Ü', 'u');

        Debug.Log($"Düzenlenmiş eşya türü: {normalizedType}");

        switch (normalizedType)
        {
            case "tuketilebilir":
            case "iksir":
                actionButton.text = "Kullan";
                actionButton.style.display = DisplayStyle.Flex;
                // The async lambda lets OnUseItem be awaited inside a clicked handler that returns
                // void.
                actionButton.clicked += async () => await OnUseItem(itemDetails);
                break;

            case "kask":
            case "zirh":
            case "silah":
            case "bot":
                actionButton.text = "Kuşan";
                actionButton.style.display = DisplayStyle.Flex;
                actionButton.clicked += () => OnEquipItem(itemDetails);
                break;

            default:
                actionButton.style.display = DisplayStyle.None;
                Debug.Log($"Bilinmeyen eşya türü: {normalizedType}");
                break;
        }
    }
    private async Task OnUseItem(WebRequestManager.ItemDetails itemDetails)
    {
        // A missing character id is shown to the user here, while OnEquipItem only logs it.
        int characterId = PlayerPrefs.GetInt("CurrentCharacterId", -1);
        if (characterId == -1)
        {
            mainDesktop.ShowNotification("Karakter bilgisi bulunamadı!", NotificationType.Error);
            return;
        }

        var actionButton = detailsWindow.Q<Button>("ActionButton");
        // The button is disabled with a progress label during the request so repeated clicks
        // cannot send a second use.
        actionButton.SetEnabled(false);
        actionButton.text = "Kullanılıyor...";

        var (success, message) = await WebRequestManager.Instance.UseConsumableItem(characterId, itemDetails.esya_id);

        if (success)
        {
            // UI'ý güncellemek için olaylarý tetikle
            EventManager.Instance.TriggerStatsUpdate();
            EventManager.Instance.TriggerInventoryUpdate();

            mainDesktop.ShowNotification($"{itemDetails.esya_adi} kullanıldı!", NotificationType.Success);

            // Envanteri yenile
            await LoadInventoryItems();
            // Detay penceresini kapat
            CloseDetailsWindow();
        }
                
            // A StatsScript that exists but is inactive in the hierarchy is not refreshed.
            if (success)
            {
                // StatsScript'i güncelle
                StatsScript statsScript = FindAnyObjectByType<StatsScript>();
                if (statsScript != null && statsScript.gameObject.activeInHierarchy)
                {
                    statsScript.RefreshStats();
                }
            }
        else
        {
            // Only the failure path restores the button, because success closes the panel that
            // holds it.
            actionButton.SetEnabled(true);
            actionButton.text = "Kullan";
            mainDesktop.ShowNotification(message, NotificationType.Error);
        }
    }

    private async void OnEquipItem(WebRequestManager.ItemDetails itemDetails)
    {
        int characterId = PlayerPrefs.GetInt("CurrentCharacterId", -1);
        if (characterId == -1)
        {
            Debug.LogError("Karakter ID'si bulunamadı!");
            return;
        }

        var actionButton = detailsWindow.Q<Button>("ActionButton");
        actionButton.SetEnabled(false);
        actionButton.text = "Kuşanılıyor...";
        // Sends the raw esya_turu, not the normalized one; on success updatedStats carries the
        // character's new stats.
        var (success, message, updatedStats) = await WebRequestManager.Instance.EquipItem(
            characterId,
            itemDetails.esya_id,
            itemDetails.esya_turu
        );

        if (success)
        {
            mainDesktop.ShowNotification($"{itemDetails.esya_adi} başarıyla kuşanıldı!", NotificationType.Success);
            // Kuþanma baþarýlý olduðunda EventManager'den tetikle
            EventManager.Instance.TriggerStatsUpdate();
            EventManager.Instance.TriggerInventoryUpdate();
            EventManager.Instance.TriggerEquipmentUpdate();
        }
        
        // On success the panel is closed and updatedStats is also pushed straight to StatsScript,
        // on top of the events fired above.
        if (success)
        {
            Debug.Log($"{itemDetails.esya_adi} başarıyla kuşanıldı");
            CloseDetailsWindow();
            UpdateCharacterStats(updatedStats);
        }
        else
        {
            // Restores the button so the user can retry, and shows the server's message.
            actionButton.SetEnabled(true);
            actionButton.text = "Kuşan";
            mainDesktop.ShowNotification($"Eşya kuşanılamadı: {message}", NotificationType.Error);
        }
    }
    /// <summary>
    /// Unlike the refresh in OnUseItem, this updates the first StatsScript found whether or not it
    /// is active.
    /// </summary>
    private void UpdateCharacterStats(WebRequestManager.CharacterStatsData updatedStats)
    {
        // Karakter statlarýný günceller
        // Bu kýsýmda karakter statlarýný gösteren UI elementlerini güncelle
        StatsScript statsScript = FindAnyObjectByType<StatsScript>();
        if (statsScript != null)
        {
            statsScript.UpdateStats(updatedStats);
        }

    }

    /// <summary>
    /// Unregistering first keeps at most one registration of OnGlobalClick on the root, since
    /// ShowItemDetails can run many times.
    /// </summary>
    private void RegisterGlobalClickHandler()
    {
        // Her seferinde önce eski handler'ý kaldýrýyoruz
        UnregisterGlobalClickHandler();
        // NoTrickleDown registers for the bubble phase, so the root sees the press after the
        // target element does.
        mainDesktop.Root.RegisterCallback<PointerDownEvent>(OnGlobalClick, TrickleDown.NoTrickleDown);
    }

    private void UnregisterGlobalClickHandler()
    {
        // Guards against a missing MainDesktopEvents, since OnEnable can return early.
        if (mainDesktop != null && mainDesktop.Root != null)
        {
            mainDesktop.Root.UnregisterCallback<PointerDownEvent>(OnGlobalClick, TrickleDown.NoTrickleDown);
        }
    }

    private void OnGlobalClick(PointerDownEvent evt)
    {
        // Detay penceresi açýksa ve týklama pencere dýþýndaysa kapat
        if (detailsWindow != null)
        {
            var clickPosition = evt.position;
            // A press anywhere inside the panel, including on its action button, keeps it open.
            if (!detailsWindow.worldBound.Contains(clickPosition))
            {
                CloseDetailsWindow();
            }
        }
    }

    /// <summary>
    /// Does nothing when no panel is open, so ShowItemDetails and the outside-click handler can
    /// call it unconditionally.
    /// </summary>
    private void CloseDetailsWindow()
    {
        if (detailsWindow != null)
        {
            UnregisterGlobalClickHandler(); // Detay penceresi kapatýlýrken de handler'ý kaldýr
            mainDesktop.Root.Remove(detailsWindow);
            detailsWindow = null;
        }
    }

    private void CloseInventoryTab()
    {
        // The details panel lives in the root beside the window and is positioned from it, so it
        // is closed first.
        CloseDetailsWindow(); // Envanter kapatýlýrken detay penceresini de kapat
        if (inventoryTab != null)
        {
            mainDesktop.Root.Remove(inventoryTab);
            mainDesktop.RemoveTaskbarIcon("InventoryTabIcon"); // Taskbar'dan da kaldýr
            inventoryTab = null;
        }
    }

    /// <summary>
    /// A missing button is skipped without an error.
    /// </summary>
    private void SetupCloseButton(VisualElement element, string buttonName, System.Action closeAction)
    {
        var closeButton = element.Q<Button>(buttonName);
        if (closeButton != null)
        {
            closeButton.clicked += closeAction;
        }
    }
}
