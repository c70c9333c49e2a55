/*
 * Runs the market window. ShopItem holds one offer, and ShopScript opens the window, shows four
 * items chosen by the server and buys one on confirmation. OpenShopTab creates the window, shows
 * the player's money, binds the four slot buttons and then loads the items. Slot clicks index into
 * currentItems, which LoadShopItems keeps in step with the button texts. A purchase runs through a
 * confirmation dialog and the server call, then shows a result dialog; on success it refreshes the
 * money and loads a fresh set of items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using System.Threading.Tasks;
using Firebase.Database;
using UnityEngine.Networking;

/// <summary>
/// Item record returned by GetRandomShopItems. nadirlik selects the slot color in LoadShopItems,
/// and fiyat is the price shown on the slot and in the dialog.
/// </summary>
[Serializable]
public class ShopItem
{
    public int esya_id;
    public string esya_adi;
    public string esya_turu;
    public string nadirlik;
    public int seviye_gereksinimi;
    public int can_bonusu;
    public int mana_bonusu;
    public int guc_bonusu;
    public int ceviklik_bonusu;
    public int dayaniklilik_bonusu;
    public int zeka_bonusu;
    public int fiyat;
}

public class ShopScript : MonoBehaviour
{
    [SerializeField]
    private string shopUxmlFilePath = "UI/ShopTab";
    private VisualElement shopTab;
    private MainDesktopEvents mainDesktop;
    private Button[] shopSlots;
    private Label playerMoneyLabel;
    /// <summary>
    /// Holds the items behind the four slots, index for index, and stays null until the first load
    /// succeeds.
    /// </summary>
    private List<ShopItem> currentItems;

    void OnEnable()
    {
        mainDesktop = GetComponent<MainDesktopEvents>();
        if (mainDesktop == null)
        {
            Debug.LogError("MainDesktopEvents component not found!");
            return;
        }
    }

    public async void OpenShopTab()
    {
        if (shopTab != null)
        {
            return;
        }

        VisualTreeAsset shopUxmlFile = Resources.Load<VisualTreeAsset>(shopUxmlFilePath);
        if (shopUxmlFile == null)
        {
            Debug.LogError("UXML file not found: " + shopUxmlFilePath);
            return;
        }

        // "ShopTabIcon" is the same id that CloseShopTab passes to RemoveTaskbarIcon.
        shopTab = mainDesktop.CreateDraggableElement(shopUxmlFile, "ShopTabIcon", "Market", 500, 500);
        playerMoneyLabel = shopTab.Q<Label>("PlayerMoney");

        // The money loads before the slots are bound and before the items load; the close button
        // is wired last, after LoadShopItems finishes.
        await UpdatePlayerMoney();

        // Initialize shop slots array
        shopSlots = new Button[4];
        for (int i = 0; i < 4; i++)
        {
            shopSlots[i] = shopTab.Q<Button>($"Slot{i + 1}");
            // Copying i gives each lambda its own index. A for-loop variable is shared across
            // iterations, so capturing i itself would leave every handler seeing 4 once the loop
            // ends.
            int slotIndex = i; // Local copy for closure
            shopSlots[i].clicked += () => OnSlotClicked(slotIndex);
        }

        await LoadShopItems();

        SetupCloseButton(shopTab, "CloseButton", () => CloseShopTab());
    }

    async Task LoadShopItems()
    {
        // A null result leaves the previous items and slot texts in place.
        var items = await WebRequestManager.Instance.GetRandomShopItems(4);
        if (items != null)
        {
            currentItems = items;
            // The loop stops at the shorter of the list and the four slots. With three items,
            // Slot4 keeps its earlier text and currentItems holds only three entries, so a click
            // on it does nothing.
            for (int i = 0; i < items.Count && i < shopSlots.Length; i++)
            {
                var item = items[i];
                shopSlots[i].text = $"{item.esya_adi}\n{item.fiyat} Altın";
                
                // Nadirlik rengine göre buton arka planını ayarla
                switch (item.nadirlik)
                {
                    // Each listed nadirlik value maps to one fixed color; a value matching no case
                    // leaves the background as it was.
                    case "YAYGIN":
                        shopSlots[i].style.backgroundColor = new Color(0.7f, 0.7f, 0.7f);
                        break;
                    case "AZ_YAYGIN":
                        shopSlots[i].style.backgroundColor = new Color(0, 0.7f, 0);
                        break;
                    case "NADIR":
                        shopSlots[i].style.backgroundColor = new Color(0, 0, 0.7f);
                        break;
                    case "EFSANEVI":
                        shopSlots[i].style.backgroundColor = new Color(0.7f, 0, 0.7f);
                        break;
                    case "ESATIRI":
                        shopSlots[i].style.backgroundColor = new Color(1f, 0.84f, 0);
                        break;
                }
            }
        }
    }

    void OnSlotClicked(int slotIndex)
    {
        // Ignores clicks that arrive before any items have loaded, or on a slot with no item
        // behind it.
        if (currentItems != null && slotIndex < currentItems.Count)
        {
            var item = currentItems[slotIndex];
            ShowItemStats(item);
        }
    }

    async void ShowItemStats(ShopItem item)
    {
        string statsMessage = $"Eşya: {item.esya_adi}\n" +
                            $"Tür: {item.esya_turu}\n" +
                            $"Nadirlik: {item.nadirlik}\n" +
                            $"Seviye: {item.seviye_gereksinimi}\n\n" +
                            $"Can Bonusu: {item.can_bonusu}\n" +
                            $"Mana Bonusu: {item.mana_bonusu}\n" +
                            $"Güç Bonusu: {item.guc_bonusu}\n" +
                            $"Çeviklik Bonusu: {item.ceviklik_bonusu}\n" +
                            $"Dayanıklılık Bonusu: {item.dayaniklilik_bonusu}\n" +
                            $"Zeka Bonusu: {item.zeka_bonusu}\n\n" +
                            $"Fiyat: {item.fiyat} Altın\n\n" +
                            $"Satın almak istiyor musunuz?";

        bool purchase = await mainDesktop.ShowDialog("Eşya Bilgisi", statsMessage, "Evet", "Hayır");
        if (purchase)
        {
            await PurchaseItem(item);
        }
    }

    async Task PurchaseItem(ShopItem item)
    {
        // Without a stored user id, the purchase ends here with no dialog.
        int userId = PlayerPrefs.GetInt("CurrentUserId", -1);
        if (userId == -1) return;

        var (success, message) = await WebRequestManager.Instance.PurchaseShopItem(userId, item.esya_id);
        
        if (success)
        {
            // On success the steps run in order: the confirmation dialog, the updated money, then
            // a new random set of four items that replaces the current ones.
            await mainDesktop.ShowDialog("Başarılı", "Eşya başarıyla satın alındı!", "Tamam", null);
            await UpdatePlayerMoney();
            await LoadShopItems();
        }
        else
        {
            // The server's message is shown unchanged in the error dialog.
            await mainDesktop.ShowDialog("Hata", message, "Tamam", null);
        }
    }

    async Task UpdatePlayerMoney()
    {
        int userId = PlayerPrefs.GetInt("CurrentUserId", -1);
        if (userId == -1) return;

        var playerData = await WebRequestManager.Instance.GetPlayerData(userId);
        if (playerData != null)
        {
            playerMoneyLabel.text = $"Para: {playerData.para} Altın";
        }
    }

    void CloseShopTab()
    {
        if (shopTab != null)
        {
            mainDesktop.Root.Remove(shopTab);
            mainDesktop.RemoveTaskbarIcon("ShopTabIcon");
            // Clearing the field lets OpenShopTab build a new window, which rebinds shopSlots.
            shopTab = null;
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
