/*
 * Opens a draggable voting window from a UXML asset, shows the current question and up to four
 * options with their vote counts from a Firebase Realtime Database, and lets the user edit the
 * question or cast a vote. OpenVoteWindow has to run first: it creates the window, looks up the UI
 * elements, starts Firebase and subscribes to the "voting" node, after which each ValueChanged
 * event refreshes the labels. Firebase callbacks and task continuations queue their UI work
 * through UnityMainThreadDispatcher. Saving always writes the question under the id "q1" with
 * zeroed counts, while voting raises one option's count and the question's totalVotes in the
 * history branch through transactions.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Firebase;
using Firebase.Database;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

public class VotingManager : MonoBehaviour
{
    /// <summary>
    /// Root reference of the app built in InitializeFirebase; it stays null until that succeeds,
    /// and OpenVoteEdit, SaveVoteData and CastVote all need it set to do anything.
    /// </summary>
    private DatabaseReference databaseReference;
    /// <summary>
    /// Holds the FirebaseApp created with explicit options; FirebaseDatabase.GetInstance uses it to
    /// reach the configured database.
    /// </summary>
    private FirebaseApp app;
    /// <summary>
    /// Root of the open window; non-null means the window is open, which OpenVoteWindow uses to
    /// refuse a second window and CloseVoteWindow resets.
    /// </summary>
    private VisualElement voteTab;
    /// <summary>
    /// Taken from the same GameObject in OnEnable; supplies window creation, the Root the window is
    /// removed from, and taskbar icon removal.
    /// </summary>
    private MainDesktopEvents mainDesktop;
    
    // Display ve Edit UI elementleri
    private VisualElement voteDisplayPanel;
    private VisualElement voteEditPanel;
    private Label questionDisplayText;
    /// <summary>
    /// Both arrays hold four entries where index i matches the element suffix i + 1 and the
    /// database option key i + 1; an entry stays null if the UXML lacks that element.
    /// </summary>
    private Label[] optionTexts;
    private Label[] valueTexts;
    
    // Edit UI elementleri
    private TextField questionInput;
    /// <summary>
    /// Same indexing as optionTexts: index 0 is option-input-1 and is saved under options/1.
    /// </summary>
    private TextField[] optionInputs;
    private Button saveButton;

    /// <summary>
    /// Path inside a Resources folder, given without file extension, as Resources.Load expects.
    /// </summary>
    [SerializeField] private string voteUxmlFilePath = "UI/VoteDisplay";

    /// <summary>
    /// Only caches the sibling component and logs if it is absent; OpenVoteWindow later calls
    /// mainDesktop without checking it.
    /// </summary>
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
    /// Switches the window to display mode; it is also the handler of the display-mode button and
    /// runs after opening the window and after a successful save.
    /// </summary>
    public void OpenVoteDisplay()
    {
        // Display panelini göster
        if (voteDisplayPanel != null)
        {
            SetPanelVisibility(voteDisplayPanel, true);
        }
        
        // Edit panelini gizle
        if (voteEditPanel != null)
        {
            SetPanelVisibility(voteEditPanel, false);
        }
    }
    
    /// <summary>
    /// Flex shows the panel and None removes it from layout entirely, so the hidden panel takes no
    /// space.
    /// </summary>
    private void SetPanelVisibility(VisualElement panel, bool isVisible)
    {
        if (panel != null)
        {
            panel.style.display = isVisible ? DisplayStyle.Flex : DisplayStyle.None;
        }
    }

    /// <summary>
    /// Order matters: the UI elements are looked up before Firebase starts, so the labels exist
    /// when the first ValueChanged event arrives, and the close buttons are wired only after the
    /// Firebase await finishes.
    /// </summary>
    public async void OpenVoteWindow()
    {
        // Calling this while the window is already open does nothing.
        if (voteTab != null) return;

        VisualTreeAsset voteAsset = Resources.Load<VisualTreeAsset>(voteUxmlFilePath);
        if (voteAsset == null)
        {
            Debug.LogError($"UXML file not found: {voteUxmlFilePath}");
            return;
        }

        // "VoteWindow" is the same key CloseVoteWindow passes to RemoveTaskbarIcon, and 400 and
        // 500 are passed as the window's size arguments.
        voteTab = mainDesktop.CreateDraggableElement(voteAsset, "VoteWindow", "Oylama", 400, 500);

        InitializeUIElements();
        await InitializeFirebase();

        // Both button names are tried because SetupCloseButton skips a name it cannot find, so a
        // layout using either name gets a working close button.
        SetupCloseButton(voteTab, "Close", CloseVoteWindow);
        SetupCloseButton(voteTab, "CloseButton", CloseVoteWindow);
        
        // Pencere açılınca display modunda başla
        OpenVoteDisplay();
    }

    /// <summary>
    /// Missing labels are logged and skipped, but the display, edit and save buttons are used
    /// without a null check, so the UXML must contain all three.
    /// </summary>
    private void InitializeUIElements()
    {
        // Panelleri bul
        voteDisplayPanel = voteTab.Q<VisualElement>("vote-display-panel");
        voteEditPanel = voteTab.Q<VisualElement>("vote-edit-panel");
        
        // Display elementleri
        questionDisplayText = voteTab.Q<Label>("question-display-text");
        optionTexts = new Label[4];
        valueTexts = new Label[4];
        
        for (int i = 0; i < 4; i++)
        {
            optionTexts[i] = voteTab.Q<Label>($"option-text-{i + 1}");
            if (optionTexts[i] == null)
            {
                Debug.LogError($"option-text-{i + 1} element not found!");
            }
            else
            {
                optionTexts[i].style.display = DisplayStyle.Flex;
                // The loop variable is copied so each click handler keeps its own index; clicking
                // option-text-3 calls CastVote(2), which writes under options/3.
                int optionIndex = i;
                optionTexts[i].RegisterCallback<ClickEvent>(evt => CastVote(optionIndex));
            }
            
            valueTexts[i] = voteTab.Q<Label>($"value-text-{i + 1}");
            if (valueTexts[i] == null)
            {
                Debug.LogError($"value-text-{i + 1} element not found!");
            }
            else
            {
                valueTexts[i].style.display = DisplayStyle.Flex;
            }
        }

        // Edit elementleri
        questionInput = voteTab.Q<TextField>("question-input");
        optionInputs = new TextField[4];
        for (int i = 0; i < 4; i++)
        {
            optionInputs[i] = voteTab.Q<TextField>($"option-input-{i + 1}");
        }
        
        saveButton = voteTab.Q<Button>("save-button");
        
        // Mod değiştirme butonları
        Button displayModeButton = voteTab.Q<Button>("open-display-button");
        Button editModeButton = voteTab.Q<Button>("open-edit-button");
        
        displayModeButton.clicked += OpenVoteDisplay;
        editModeButton.clicked += OpenVoteEdit;
        
        saveButton.clicked += SaveVoteData;
    }

    /// <summary>
    /// The ValueChanged handler is removed before the window is detached, so later database changes
    /// no longer write to labels of a closed window; clearing voteTab lets OpenVoteWindow build a
    /// new one.
    /// </summary>
    private void CloseVoteWindow()
    {
        if (voteTab != null)
        {
            if (databaseReference != null)
            {
                // The same method group added in ListenToVoteData must be removed here, otherwise
                // the subscription stays.
                databaseReference.Child("voting").ValueChanged -= HandleVoteDataChange;
            }
            mainDesktop.Root.Remove(voteTab);
            mainDesktop.RemoveTaskbarIcon("VoteWindow");
            voteTab = null;
        }
    }

    /// <summary>
    /// A button that is not found is ignored rather than treated as an error.
    /// </summary>
    private void SetupCloseButton(VisualElement element, string buttonName, Action closeAction)
    {
        var button = element.Q<Button>(buttonName);
        if (button != null)
        {
            button.clicked += closeAction;
        }
    }

    /// <summary>
    /// Checks Firebase dependencies, replaces the default app with one built from the options
    /// below, takes its root reference and starts listening; every failure is only logged, leaving
    /// databaseReference null.
    /// </summary>
    private async Task InitializeFirebase()
    {
        try
        {
            Debug.Log("Firebase başlatılıyor...");
            var dependencyStatus = await FirebaseApp.CheckAndFixDependenciesAsync();
            
            if (dependencyStatus == DependencyStatus.Available)
            {
                // Önce mevcut uygulamayı temizle
                if (FirebaseApp.DefaultInstance != null)
                {
                    FirebaseApp.DefaultInstance.Dispose();
                }

                // DatabaseUrl selects which Realtime Database the new app talks to.
                var options = new AppOptions
                {
                    DatabaseUrl = new Uri("https://vote-database.example/")
                };
                
                app = FirebaseApp.Create(options);
                Debug.Log($"Firebase app created successfully with URL: {options.DatabaseUrl}");
                
                // Database referansını yeni app instance'dan al
                databaseReference = FirebaseDatabase.GetInstance(app).RootReference;
                
                if (databaseReference != null)
                {
                    Debug.Log("Database reference initialized successfully");
                    ListenToVoteData();
                }
                else
                {
                    Debug.LogError("Database reference is null!");
                }
            }
            else
            {
                Debug.LogError($"Firebase bağımlılıkları yüklenemedi: {dependencyStatus}");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Firebase başlatma hatası: {e.Message}\nStackTrace: {e.StackTrace}");
        }
    }

    /// <summary>
    /// ValueChanged fires once with the current data and again after every change anywhere under
    /// "voting", so this one subscription drives all display updates.
    /// </summary>
    private void ListenToVoteData()
    {
        databaseReference.Child("voting").ValueChanged += HandleVoteDataChange;
    }

    /// <summary>
    /// Expects voting/currentQuestionId and voting/questions/{id} holding voteText and options/1 to
    /// options/4, each with text and value; a database error is logged and a missing "voting" node
    /// is ignored.
    /// </summary>
    private void HandleVoteDataChange(object sender, ValueChangedEventArgs args)
    {
        if (args.DatabaseError != null)
        {
            Debug.LogError($"Database error: {args.DatabaseError.Message}");
            return;
        }

        if (args.Snapshot != null && args.Snapshot.Exists)
        {
            try
            {
                // The outer try only covers queueing the work; the UI update itself runs later and
                // is guarded by the inner try.
                UnityMainThreadDispatcher.Instance().Enqueue(() => 
                {
                    try
                    {
                        // Önce currentQuestionId'yi alalım
                        string currentQuestionId = args.Snapshot.Child("currentQuestionId").Value?.ToString();
                        // Without a current question id the labels keep whatever they showed
                        // before.
                        if (string.IsNullOrEmpty(currentQuestionId))
                        {
                            Debug.LogError("Current question ID is null or empty");
                            return;
                        }

                        // Ardından o ID'ye sahip soruyu bulalım
                        var questionSnapshot = args.Snapshot.Child("questions").Child(currentQuestionId);
                        if (!questionSnapshot.Exists)
                        {
                            Debug.LogError($"Question with ID {currentQuestionId} not found");
                            return;
                        }

                        // Soru metnini güncelle
                        string voteText = questionSnapshot.Child("voteText").Value?.ToString();
                        // An empty voteText keeps the previous question text instead of blanking
                        // it.
                        if (!string.IsNullOrEmpty(voteText) && questionDisplayText != null)
                        {
                            questionDisplayText.text = voteText;
                        }
                        
                        var optionsSnapshot = questionSnapshot.Child("options");
                        if (optionsSnapshot.Exists)
                        {
                            // Option keys are the strings "1" to "4", so index i reads child i +
                            // 1.
                            for (int i = 0; i < 4; i++)
                            {
                                var optionSnapshot = optionsSnapshot.Child((i + 1).ToString());
                                // An option node that does not exist leaves that row exactly as it
                                // was.
                                if (optionSnapshot.Exists)
                                {
                                    string optionText = optionSnapshot.Child("text").Value?.ToString();
                                    if (optionTexts[i] != null && valueTexts[i] != null)
                                    {
                                        // Eğer seçenek metni boşsa display:none ile gizle
                                        if (string.IsNullOrWhiteSpace(optionText))
                                        {
                                            // Blank or whitespace text hides both the option and
                                            // its count, so a question saved with two filled
                                            // options shows only two rows.
                                            optionTexts[i].style.display = DisplayStyle.None;
                                            valueTexts[i].style.display = DisplayStyle.None;
                                            Debug.Log($"Hiding option {i + 1} as it's empty");
                                        }
                                        else
                                        {
                                            // Seçenek doluysa, değerlerini güncelle
                                            optionTexts[i].style.display = DisplayStyle.Flex;
                                            valueTexts[i].style.display = DisplayStyle.Flex;
                                            optionTexts[i].text = optionText;
                                            
                                            string value = optionSnapshot.Child("value").Value?.ToString();
                                            // A missing value shows "0"; an existing value is
                                            // shown as its raw string, for example 7 becomes "7".
                                            valueTexts[i].text = value ?? "0";
                                            Debug.Log($"Updated option {i + 1} text: {optionText}, value: {value}");
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"Error updating UI: {e.Message}\nStackTrace: {e.StackTrace}");
                    }
                });
            }
            catch (Exception e)
            {
                Debug.LogError($"Error parsing snapshot: {e.Message}\nStackTrace: {e.StackTrace}");
            }
        }
    }

    /// <summary>
    /// Switches to edit mode and then fills the inputs from the database, so the fields reflect the
    /// stored question.
    /// </summary>
    public void OpenVoteEdit()
    {
        // Display panelini gizle
        SetPanelVisibility(voteDisplayPanel, false);
        
        // Edit panelini göster
        SetPanelVisibility(voteEditPanel, true);
        
        LoadCurrentDataToEdit();
    }

    /// <summary>
    /// A one-time read of the whole "voting" node; the result arrives in a task continuation, so
    /// the field updates are queued through the dispatcher, and a failed read is only logged.
    /// </summary>
    private void LoadCurrentDataToEdit()
    {
        databaseReference.Child("voting").GetValueAsync().ContinueWith(task =>
        {
            if (task.IsFaulted)
            {
                Debug.LogError($"Veri yüklenemedi: {task.Exception?.Message}");
                return;
            }

            if (task.Result != null && task.Result.Exists)
            {
                UnityMainThreadDispatcher.Instance().Enqueue(() => 
                {
                    try
                    {
                        // Soru metnini yükle
                        var questionSnapshot = task.Result.Child("questions/" + task.Result.Child("currentQuestionId").Value);
                        string voteText = questionSnapshot.Child("voteText").Value?.ToString();
                        if (!string.IsNullOrEmpty(voteText) && questionInput != null)
                        {
                            questionInput.value = voteText;
                        }

                        // Seçenekleri yükle
                        var optionsSnapshot = questionSnapshot.Child("options");
                        if (optionsSnapshot.Exists)
                        {
                            for (int i = 0; i < 4; i++)
                            {
                                var optionSnapshot = optionsSnapshot.Child((i + 1).ToString());
                                if (optionSnapshot.Exists && optionInputs[i] != null)
                                {
                                    string optionText = optionSnapshot.Child("text").Value?.ToString();
                                    // An empty stored option text leaves whatever the field
                                    // already holds.
                                    if (!string.IsNullOrEmpty(optionText))
                                    {
                                        optionInputs[i].value = optionText;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"Error loading edit data: {e.Message}\nStackTrace: {e.StackTrace}");
                    }
                });
            }
        });
    }

    /// <summary>
    /// Builds one multi-path update under "voting": currentQuestionId becomes "q1", questions/q1
    /// gets the typed question with all four options at value 0, and the history entry restarts
    /// with totalVotes 0. Because the id is always "q1", each save replaces the previous question
    /// and resets every count.
    /// </summary>
    public void SaveVoteData()
    {
        try
        {
            // Mevcut zamanı UTC olarak al
            string currentTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

            // questions düğümü için veri hazırla
            var questionData = new Dictionary<string, object>();
            var optionsData = new Dictionary<string, object>();
            
            // Yeni soru metnini ekle
            questionData["voteText"] = questionInput?.value ?? "";
            questionData["createdAt"] = currentTime;
            questionData["updatedAt"] = currentTime;

            // Şıkları hazırla
            for (int i = 0; i < 4; i++)
            {
                // All four options are written even when their text is empty; the display side
                // hides the empty ones.
                var optionData = new Dictionary<string, object>
                {
                    ["text"] = optionInputs[i]?.value ?? "",
                    ["value"] = 0
                };
                optionsData[(i + 1).ToString()] = optionData;
            }
            
            questionData["options"] = optionsData;

            // Benzersiz bir ID oluşturmuyoruz, sabit bir ID kullanıyoruz
            string questionId = "q1";

            // Tüm verileri bir araya getir
            var updates = new Dictionary<string, object>
            {
                // Mevcut soru ID'sini güncelle
                { "currentQuestionId", questionId },
                
                // Soruyu sorular düğümünde kaydet
                { $"questions/{questionId}", questionData }
            };
            
            // Aynı soruyu oylama geçmişine de ekle
            var historyData = new Dictionary<string, object>
            {
                ["voteText"] = questionInput?.value ?? "",
                ["startTime"] = currentTime,
                ["endTime"] = null,
                ["totalVotes"] = 0
            };
            
            // UpdateChildrenAsync replaces each listed path as a whole, so fields under
            // questions/q1 and votingHistory/questions/q1 that are not rebuilt here are dropped,
            // while other children of "voting" stay; endTime set to null is stored as absent.
            updates[$"votingHistory/questions/{questionId}"] = historyData;

            // Veriyi Firebase'e kaydet
            databaseReference.Child("voting").UpdateChildrenAsync(updates).ContinueWith(task =>
            {
                // On failure only a log entry is written and the edit panel stays open.
                if (task.IsFaulted)
                {
                    Debug.LogError($"Veri kaydedilemedi: {task.Exception?.Message}");
                    return;
                }
            
                // The return to display mode is queued through the dispatcher because this
                // continuation is not tied to Unity's update loop; the ValueChanged listener
                // refreshes the labels with the saved data.
                UnityMainThreadDispatcher.Instance().Enqueue(() => 
                {
                    Debug.Log("Veri başarıyla kaydedildi!");
                    // Kaydetme sonrası display moduna geri dön
                    OpenVoteDisplay();
                });
            });
        }
        catch (Exception e)
        {
            Debug.LogError($"Error saving vote data: {e.Message}\nStackTrace: {e.StackTrace}");
        }
    }

    /// <summary>
    /// Reads the current question id, then increments voting/questions/{id}/options/{optionIndex +
    /// 1}/value in a transaction and, from inside it, starts a second transaction on
    /// votingHistory/questions/{id}/totalVotes. For optionIndex 0 on question q1 with value 5 and
    /// totalVotes 5, both become 6.
    /// </summary>
    public void CastVote(int optionIndex)
    {
        // Before Firebase is ready a click does nothing.
        if (databaseReference == null) return;

        var votingRef = databaseReference.Child("voting");
        votingRef.Child("currentQuestionId").GetValueAsync().ContinueWith(task =>
        {
            if (task.IsFaulted)
            {
                Debug.LogError($"Failed to get current question ID: {task.Exception?.Message}");
                return;
            }

            string currentQuestionId = task.Result.Value?.ToString();
            if (string.IsNullOrEmpty(currentQuestionId))
            {
                Debug.LogError("Current question ID is null or empty");
                return;
            }

            string optionPath = $"questions/{currentQuestionId}/options/{optionIndex + 1}/value";
            // A Firebase transaction handler can run more than once, first against the locally
            // cached value and again whenever the server value differs, so the flag keeps the
            // nested totalVotes transaction from being started on each run.
            bool totalCounted = false; // İşlem yeniden denense de toplam bir kez artar
            
            votingRef.Child(optionPath).RunTransaction(mutableData =>
            {
                try
                {
                    // Güvenli bir şekilde tip dönüşümü yap
                    int currentValue = 0;
                    if (mutableData.Value != null)
                    {
                        // Convert.ToInt32 accepts the long or double the database returns; a
                        // non-numeric value throws and ends in Abort, leaving the count unchanged.
                        currentValue = Convert.ToInt32(mutableData.Value);
                    }
                    
                    mutableData.Value = currentValue + 1;

                    // İlgili sorunun totalVotes değerini güncelle
                    if (!totalCounted)
                    {
                        totalCounted = true;
                        var totalVotesRef = votingRef.Child($"votingHistory/questions/{currentQuestionId}/totalVotes");
                        totalVotesRef.RunTransaction(totalVotesMutableData =>
                        {
                            int currentTotal = 0;
                            // A missing totalVotes node counts as 0, so the first vote sets it to
                            // 1.
                            if (totalVotesMutableData.Value != null)
                            {
                                currentTotal = Convert.ToInt32(totalVotesMutableData.Value);
                            }
                            
                            totalVotesMutableData.Value = currentTotal + 1;
                            return TransactionResult.Success(totalVotesMutableData);
                        });
                    }
                    
                    return TransactionResult.Success(mutableData);
                }
                catch (Exception e)
                {
                    Debug.LogError($"Vote transaction error: {e.Message}");
                    // Aborting ends the transaction without writing, so this option's count keeps
                    // its stored value.
                    return TransactionResult.Abort();
                }
            });
        });
    }
}
