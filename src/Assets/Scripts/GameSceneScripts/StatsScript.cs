/*
 * Shows the character's stats in a window and lets the player spend points on four stats.
 * OpenStatsTab creates the window and binds the four increase buttons, which start disabled, then
 * loads the stats. LoadCharacterStats fills the labels, stores characterId for later UpdateStat
 * calls, and enables the buttons only when dsp is above 0. While the window is open,
 * EventManager's equipment and inventory events reload the stats. UpdateStats lets other code push
 * a stats object straight into the labels.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using System.Threading.Tasks;
using Firebase.Database;
using UnityEngine.Networking;

public class StatsScript : MonoBehaviour
{
    [SerializeField]
    private string statsUxmlFilePath = "UI/StatsTab";
    private VisualElement statsTab;
    private MainDesktopEvents mainDesktop;
    /// <summary>
    /// Only LoadCharacterStats sets this, and IncreaseStat sends it to the server, so the buttons
    /// stay disabled until the first load succeeds.
    /// </summary>
    private int characterId;

    void OnEnable()
    {
        mainDesktop = GetComponent<MainDesktopEvents>();
        if (mainDesktop == null)
        {
            Debug.LogError("MainDesktopEvents component not found!");
            return;
        }

        // İstatistik güncellemelerini dinle
        EventManager.Instance.OnEquipmentUpdated += RefreshStats;
        EventManager.Instance.OnInventoryUpdated += RefreshStats;
    }

    void OnDisable()
    {
        // Removes the two handlers that OnEnable added, so a disable and enable cycle does not
        // leave duplicates.
        EventManager.Instance.OnEquipmentUpdated -= RefreshStats;
        EventManager.Instance.OnInventoryUpdated -= RefreshStats;
    }

    public void RefreshStats()
    {
        int userId = PlayerPrefs.GetInt("CurrentUserId", -1);
        // Skips the reload while the window is closed; the discard starts LoadCharacterStats
        // without waiting for it.
        if (userId != -1 && statsTab != null)
        {
            _ = LoadCharacterStats(userId);
        }
    }

    public async void OpenStatsTab()
    {
        if (statsTab != null)
        {
            return;
        }

        VisualTreeAsset statsUxmlFile = Resources.Load<VisualTreeAsset>(statsUxmlFilePath);
        if (statsUxmlFile == null)
        {
            Debug.LogError("UXML file not found: " + statsUxmlFilePath);
            return;
        }

        statsTab = mainDesktop.CreateDraggableElement(statsUxmlFile, "StatsTabIcon", "İstatistikler", 400, 550);
        SetupCloseButton(statsTab, "Close", () => CloseStatsTab());

        SetupStatButtons();
        SetButtonsInteractable(false); // Statlar yüklenene kadar karakter ID'si bilinmez

        int userId = PlayerPrefs.GetInt("CurrentUserId", -1);
        if (userId != -1)
        {
            await LoadCharacterStats(userId);
        }
    }

    private void SetupStatButtons()
    {
        if (statsTab == null) return;

        var statButtons = new[]
        {
            ("IncreaseStrength", "guc"),
            ("IncreaseEndurance", "dayaniklilik"),
            ("IncreaseAgility", "ceviklik"),
            ("IncreaseIntelligence", "zeka")
        };

        foreach (var (buttonName, statType) in statButtons)
        {
            var button = statsTab.Q<Button>(buttonName);
            if (button != null)
            {
                // Each click first disables all four buttons, so no second request starts while
                // one is pending. If IncreaseStat returns false, they are re-enabled. On true, the
                // reload inside IncreaseStat has already set them by dsp; if the reloaded dsp is
                // 0, they stay disabled.
                button.clicked += async () => {
                    SetButtonsInteractable(false);
                    if (!await IncreaseStat(statType))
                    {
                        SetButtonsInteractable(true);
                    }
                };
            }
        }
    }

    private async Task<bool> IncreaseStat(string statType)
    {
        Debug.Log($"Attempting to increase stat: {statType} for character: {characterId}");
        
        var (success, message) = await WebRequestManager.Instance.UpdateStat(characterId, statType);
        if (success)
        {
            int userId = PlayerPrefs.GetInt("CurrentUserId", -1);
            // If the user id is missing after a successful update, the method falls through to
            // false, and the click handler re-enables the buttons without a reload.
            if (userId != -1)
            {
                await LoadCharacterStats(userId);
                Debug.Log($"Stat increase successful: {statType}");
                return true;
            }
        }
        else
        {
            // Failures go to the shared UIManager error label as well as to the log.
            UIManager.Instance.ShowError(message);
            Debug.LogError($"Failed to increase stat: {message}");
        }
        return false;
    }

    private void SetButtonsInteractable(bool interactable)
    {
        if (statsTab == null) return;

        string[] buttonNames = new[]
        {
            "IncreaseStrength",
            "IncreaseEndurance",
            "IncreaseAgility",
            "IncreaseIntelligence"
        };

        foreach (var buttonName in buttonNames)
        {
            var button = statsTab.Q<Button>(buttonName);
            if (button != null)
            {
                button.SetEnabled(interactable);
            }
        }
    }

    private async Task LoadCharacterStats(int userId)
    {
        var (hasCharacter, stats) = await WebRequestManager.Instance.GetCharacterStats(userId);
        // The request may finish after the window was closed, so labels are written only when all
        // three conditions hold; any other outcome shows the error.
        if (hasCharacter && statsTab != null && stats != null)
        {
            characterId = stats.karakter_id;
            UpdateStatLabel("CharacterName", stats.karakter_adi);
            UpdateStatLabel("Level", stats.seviye.ToString());
            UpdateStatLabel("Experience", stats.deneyim.ToString());
            UpdateStatLabel("DSP", stats.dsp.ToString());
            UpdateStatLabel("Health", $"{stats.can} / {stats.max_can}");
            UpdateStatLabel("Mana", $"{stats.mana} / {stats.max_mana}");
            UpdateStatLabel("Strength", stats.guc.ToString());
            UpdateStatLabel("Endurance", stats.dayaniklilik.ToString());
            UpdateStatLabel("Agility", stats.ceviklik.ToString());
            UpdateStatLabel("Intelligence", stats.zeka.ToString());

            // Update buttons based on DSP
            SetButtonsInteractable(stats.dsp > 0);
        }
        else
        {
            UIManager.Instance.ShowError("Karakter bilgileri yüklenemedi!");
        }
    }

    private void UpdateStatLabel(string labelName, string value)
    {
        // The null-conditional turns every update into a no-op while the window is closed, and a
        // label missing from the layout is skipped.
        var label = statsTab?.Q<Label>(labelName);
        if (label != null)
        {
            label.text = value;
        }
    }

    void CloseStatsTab()
    {
        if (statsTab != null)
        {
            mainDesktop.Root.Remove(statsTab);
            mainDesktop.RemoveTaskbarIcon("StatsTabIcon");
            // Clearing the field stops RefreshStats and UpdateStats from touching the removed
            // window, and lets OpenStatsTab build a new one.
            statsTab = null;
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

    /// <summary>
    /// Unlike LoadCharacterStats, this writes only labels and ignores a null argument.
    /// CharacterName, characterId and the button states stay as they were.
    /// </summary>
    public void UpdateStats(WebRequestManager.CharacterStatsData updatedStats)
    {
        if (updatedStats == null) return;

        // Tüm istatistik etiketlerini güncelle
        UpdateStatLabel("Level", updatedStats.seviye.ToString());
        UpdateStatLabel("Experience", updatedStats.deneyim.ToString());
        UpdateStatLabel("DSP", updatedStats.dsp.ToString());
        
        // Can ve mana değerlerini açık bir şekilde güncelle
        UpdateStatLabel("Health", $"{updatedStats.can}/{updatedStats.max_can}");
        UpdateStatLabel("Mana", $"{updatedStats.mana}/{updatedStats.max_mana}");
        
        // Diğer stat değerleri
        UpdateStatLabel("Strength", updatedStats.guc.ToString());
        UpdateStatLabel("Agility", updatedStats.ceviklik.ToString());
        UpdateStatLabel("Endurance", updatedStats.dayaniklilik.ToString());
        UpdateStatLabel("Intelligence", updatedStats.zeka.ToString());
        
        // Debug log for checking values
        Debug.Log($"Can: {updatedStats.can}/{updatedStats.max_can}");
        Debug.Log($"Mana: {updatedStats.mana}/{updatedStats.max_mana}");
    }
}
