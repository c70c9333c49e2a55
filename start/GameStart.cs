/*
 * Builds the scene in code: an object holding the WebRequestManager, then one Desktop object
 * carrying a UI document loaded from the UI/Desktop resource and the screen scripts. Main then
 * hands control to the player's frame loop.
 */
using UnityEngine;
using UnityEngine.UIElements;

// Unity sahnesinin tuttuğu nesneleri kurar, sonra oynatıcıyı çalıştırır.
public static class GameStart
{
    public static void LoadScene()
    {
        new GameObject("WebRequestManager").AddComponent<WebRequestManager>();

        GameObject desktop = new GameObject("Desktop");
        // The object stays inactive while its components are added, so none of them gets Awake or
        // OnEnable until all are attached; SetActive(true) then wakes them together.
        desktop.SetActive(false);
        desktop.AddComponent<UIDocument>().visualTreeAsset = Resources.Load<VisualTreeAsset>("UI/Desktop");
        desktop.AddComponent<UIManager>();
        desktop.AddComponent<GirisYapScript>();
        desktop.AddComponent<KayitOlScript>();
        desktop.AddComponent<MainDesktopEvents>();
        desktop.AddComponent<InventoryScript>();
        desktop.AddComponent<MapScript>();
        desktop.AddComponent<StatsScript>();
        desktop.AddComponent<EquipmentScript>();
        desktop.AddComponent<VotingManager>();
        desktop.AddComponent<PostaScript>();
        desktop.AddComponent<ShopScript>();
        desktop.SetActive(true);
    }

    public static void Main()
    {
        LoadScene();
        Player.Run();
    }
}
