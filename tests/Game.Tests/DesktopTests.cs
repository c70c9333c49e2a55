/*
 * UI tests of the desktop after login. Each test begins with a newly registered character, so the
 * assertions rest on its starting state: 100 gold, a Can İksiri and a Deri Kask in the bag, two
 * unread mails with a Kısa Kılıç in the second, 5 DSP and stats of 10. The tests click named
 * elements through Player and then wait for the screen text, because the windows fill in only
 * after their server requests return.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

public class DesktopTests : GameTest
{
    public DesktopTests()
    {
        Login();
    }

    /// <summary>
    /// The shop's four slots are looked up under the money label's parent, so they come from the
    /// shop window and not from the inventory, which also has Slot buttons.
    /// </summary>
    private static Button[] ShopSlots()
    {
        return Enumerable.Range(1, 4).Select(i => Root.Q<Label>("PlayerMoney").parent.Q<Button>("Slot" + i)).ToArray();
    }

    private static int Price(Button slot)
    {
        // A slot's text is the name, a newline, then the price and Altın, so a second line of 45
        // Altın gives 45.
        return int.Parse(slot.text.Split('\n')[1].Split(' ')[0]);
    }

    private static void OpenShop()
    {
        Player.Click("Map");
        Player.Click("Shop");
        UntilShown("Label #PlayerMoney \"Para: ");
        // Slot texts fill in after the shop request returns, and Price would fail on a slot that
        // has no price line yet.
        Until(() => ShopSlots().All(s => s.text.EndsWith(" Altın")));
    }

    private static void OpenInventoryDetails(string item)
    {
        Player.Click("Inventory");
        UntilShown($"\"{item}\"");
        Player.Click(item);
        UntilShown($"Label #ItemName \"{item}\"");
    }

    [Fact]
    public void MapOpensItsWindowsAndClosesThemWithIt()
    {
        Player.Click("Map");
        foreach (string window in new[] { "Event", "Enemy", "NPC" })
        {
            Player.Click(window);
            Assert.Contains($"Button #{window}Tab \"{window}\"", Screen);
        }
        // TabContentIcon brings the map window to the front so that CloseButton closes it, and
        // with it every window it opened and all taskbar icons.
        Player.Click("TabContentIcon");
        Player.Click("CloseButton");
        Assert.DoesNotContain("#Event", Screen);
        Assert.DoesNotContain("Tab \"", Screen);
        Assert.Empty(Root.Q<VisualElement>("TaskbarIcons").Children());
    }

    [Fact]
    public void ShopShowsItemsByRarityAndSells()
    {
        OpenShop();
        Assert.Contains("Label #PlayerMoney \"Para: 100 Altın\"", Screen);
        Assert.All(ShopSlots(), s => Assert.NotEqual(default(Color), s.style.backgroundColor.value));
        // Only three catalogue items cost more than 100, so four shop slots always include one
        // that the starting gold can buy.
        Button cheap = ShopSlots().First(s => Price(s) <= 100);
        string name = cheap.text.Split('\n')[0];
        int price = Price(cheap);

        Player.Click(cheap.name);
        UntilShown($"Label #DialogMessage \"Eşya: {name}\\n");
        Player.Click("Hayır");
        Assert.DoesNotContain("#DialogTitle", Screen);

        Player.Click(cheap.name);
        UntilShown("Button #ConfirmButton \"Evet\"");
        Player.Click("Evet");
        UntilShown("Label #DialogTitle \"Başarılı\"");
        Player.Click("Tamam");
        UntilShown($"Para: {100 - price} Altın");
        Player.Click("Inventory");
        // The bag already holds one Can İksiri and one Deri Kask, so buying either of them shows
        // its name twice.
        Until(() => Count($"\"{name}\"") == (name == "Can İksiri" || name == "Deri Kask" ? 2 : 1));
    }

    [Fact]
    public void ShopRefusesWhenMoneyIsShort()
    {
        OpenShop();
        // All four slots are affordable in only 5 of the 70 possible picks of four items from
        // eight, so this reopening is seldom needed.
        while (ShopSlots().All(s => Price(s) <= 100))
        {
            Player.Click("CloseButton #1");
            OpenShop();
        }
        Player.Click(ShopSlots().First(s => Price(s) > 100).name);
        UntilShown("\"Evet\"");
        Player.Click("Evet");
        UntilShown("Label #DialogTitle \"Hata\"");
        Assert.Contains("Label #DialogMessage \"Yetersiz para\"", Screen);
        Player.Click("Tamam");
        Assert.Contains("Para: 100 Altın", Screen);
    }

    [Fact]
    public void InventoryShowsDetailsAndUsesAPotion()
    {
        OpenInventoryDetails("Can İksiri");
        Assert.Contains("Label #ItemType \"Tür: iksir\"", Screen);
        Assert.Contains("Label #ItemRarity \"Nadirlik: YAYGIN\"", Screen);
        Assert.Contains("Label #ItemLevel \"Seviye Gereksinimi: 1\"", Screen);
        Assert.Contains("Label #HealthBonus \"Can: +30\"", Screen);
        // A zero bonus gets no label at all rather than a +0 one.
        Assert.DoesNotContain("#ManaBonus", Screen);
        Player.Click("Kullan");
        UntilShown("Label \"Can İksiri kullanıldı!\"");
        Until(() => !Screen.Contains("\"Can İksiri\""));
        Assert.DoesNotContain("#ItemName", Screen);
    }

    [Fact]
    public void InventoryEquipsAnItemAndTheEquipmentShowsIt()
    {
        Player.Click("Equipment");
        UntilShown("Label #helmet-name \"Boş\"");
        Player.Click("Stats");
        UntilShown("Label #Endurance \"10\"");
        OpenInventoryDetails("Deri Kask");
        Player.Click("Kuşan");
        UntilShown("Label \"Deri Kask başarıyla kuşanıldı!\"");
        UntilShown("Label #helmet-name \"Deri Kask\"");
        // Deri Kask adds 1 to dayaniklilik, so Endurance goes from 10 to 11, and the bag is left
        // holding only the potion, which empties Slot2.
        UntilShown("Label #Endurance \"11\"");
        UntilShown("Button #Slot2 \"\"");
        Assert.DoesNotContain("#ItemName", Screen);

        // After the reloads, one click on a slot asks for its details once.
        TextWriter stdout = Console.Out;
        // Debug.Log here writes to Console.Out, so swapping the writer captures the game's log;
        // Settle lets the detail request end before the writer is restored.
        var log = new StringWriter();
        Console.SetOut(log);
        Player.Click("Can İksiri");
        Player.Settle();
        Console.SetOut(stdout);
        Assert.Single(Regex.Matches(log.ToString(), "Alınan eşya detayları"));
    }

    [Fact]
    public void ItemDetailsCloseOnAClickOutside()
    {
        OpenInventoryDetails("Deri Kask");
        // A click inside the details keeps them open, while a click on the taskbar, outside them,
        // closes them.
        Player.Click("ItemDescription");
        Assert.Contains("#ItemName", Screen);
        Player.Click("taskbar");
        Assert.DoesNotContain("#ItemName", Screen);
    }

    [Fact]
    public void StatsSpendDspUntilNoneIsLeft()
    {
        Player.Click("Stats");
        UntilShown("Label #DSP \"5\"");
        Assert.Contains("Label #CharacterName \"Kahraman\"", Screen);
        Assert.Contains("Label #Health \"100 / 100\"", Screen);
        Player.Click("IncreaseStrength");
        UntilShown("Label #Strength \"11\"");
        Assert.Contains("Label #DSP \"4\"", Screen);
        string[] stats = { "Endurance", "Agility", "Intelligence", "Strength" };
        for (int i = 0; i < stats.Length; i++)
        {
            Player.Click("Increase" + stats[i]);
            // DSP counts down from 3 to 0 as i goes from 0 to 3, and Strength ends at 12 after its
            // second point.
            UntilShown($"Label #DSP \"{3 - i}\"");
        }
        Assert.Contains("Label #Strength \"12\"", Screen);
        Assert.Contains("Button #IncreaseStrength \"+ Güç\" [disabled]", Screen);
        // With no DSP left the buttons are disabled, and Player.Click refuses a disabled button by
        // throwing.
        Assert.Throws<System.InvalidOperationException>(() => Player.Click("IncreaseIntelligence"));
    }

    [Fact]
    public void MailIsMarkedReadAndItsItemLandsInTheInventory()
    {
        Player.Click("Posta");
        UntilShown("Label \"Eşya: Kısa Kılıç\"");
        Assert.Equal(2, Count("\"Okundu Olarak İşaretle\""));
        // The second mail carries the Kısa Kılıç, and marking it read moves the item into the bag
        // as the third item, after the two starting ones.
        Player.Click("Okundu Olarak İşaretle #2");
        UntilShown("Button \"Okundu\" [disabled]");
        Player.Settle();
        Assert.Equal(1, Count("\"Okundu Olarak İşaretle\""));
        Assert.Equal(1, Count("Label \"Sana bir hediye gönderdik.\""));
        Player.Click("Inventory");
        UntilShown("Button #Slot3 \"Kısa Kılıç\"");
        Player.Click("Posta");
        Assert.DoesNotContain("#PostaScroll", Screen);
    }

    [Fact]
    public void SettingsMenuOpensClosesAndQuits()
    {
        Player.Click("Settings");
        Assert.Contains("\"OYUNDAN ÇIK\"", Screen);
        Player.Click("Settings");
        Assert.DoesNotContain("\"OYUNDAN ÇIK\"", Screen);
        Player.Click("Settings");
        Player.Click("taskbar");
        Assert.DoesNotContain("\"OYUNDAN ÇIK\"", Screen);
        Player.Click("Settings");
        Player.Click("OYUNDAN ÇIK");
        Assert.True(Player.HasQuit);
    }

    [Fact]
    public void WindowsHaveTaskbarButtonsDragAndNotify()
    {
        Player.Click("Map");
        Player.Click("Stats");
        Assert.NotNull(Front.Q<Label>("DSP"));
        Player.Click("TabContentIcon");
        Assert.NotNull(Front.Q<Button>("Event"));
        // Dragging far to the right stops at x 1120, and the next drag of -20,30 moves the window
        // from 1120,50 to 1100,80.
        Player.Drag("Event", 5000, -50);
        Assert.Contains("TemplateContainer @1120,50", Screen);
        Player.Drag("Event", -20, 30);
        Assert.Contains("TemplateContainer @1100,80", Screen);
        Player.Click("StatsTabIcon");
        Player.Click("Close");
        // Closing Stats through its taskbar icon removes only that icon, and the map's icon stays.
        Assert.DoesNotContain("#StatsTabIcon", Screen);
        Assert.Contains("#TabContentIcon", Screen);

        OpenInventoryDetails("Can İksiri");
        Player.Click("Kullan");
        UntilShown("Label \"Can İksiri kullanıldı!\"");
        Assert.Equal(20f, Root.Q<VisualElement>("NotificationsContainer").style.right.value.value);
        // The notification sits 20 from the right edge and is gone within four seconds.
        Assert.True(Player.WaitUntil(() => !Screen.Contains("kullanıldı!"), 4f));
    }
}
