/*
 * Drives the login panel shown inside the "giris-kayit" container of the UIDocument. Start hides
 * most children of "Container", sizes the login container and opens the panel; each opening closes
 * the KayitOlScript panel on the same GameObject, discards any previous login panel and clones a
 * fresh one from UXML. Submitting sends the trimmed username and the password to
 * WebRequestManager.Login. On success the user id, character id and username are stored in
 * PlayerPrefs and the hidden desktop elements are shown again, while failures go to UIManager's
 * error display.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class GirisYapScript : MonoBehaviour
{
    [SerializeField] private string girisYapUxmlFilePath = "UI/GirisYapSekme";

    private VisualElement girisYapSekme;
    private VisualElement girisKayitContainer;
    private VisualElement mainContainer;

    private TextField kullaniciAdiInput;
    private TextField sifreInput;
    private Button gizleGosterButton;
    private Label errorMessage;

    private bool sifreGizli = true;

    private void Start()
    {
        UIDocument uiDocument = GetComponent<UIDocument>();

        if (uiDocument == null)
        {
            Debug.LogError("UIDocument is not assigned!");
            return;
        }

        var root = uiDocument.rootVisualElement;
        mainContainer = root.Q<VisualElement>("Container");

        // Hiding runs before the login container lookup, so the desktop stays hidden even if that
        // lookup fails below.
        HideMainContainerElements();

        girisKayitContainer = root.Q<VisualElement>("giris-kayit");

        if (girisKayitContainer == null)
        {
            Debug.LogError("giris-kayit container not found!");
            return;
        }
        
        girisKayitContainer.style.width = new Length(770, LengthUnit.Pixel);
        girisKayitContainer.style.height = new Length(500, LengthUnit.Pixel);

        SetupButtons(root);

        OpenGirisYapSekme();
    }

    private void HideMainContainerElements()
    {
        if (mainContainer != null)
        {
            foreach (var child in mainContainer.Children())
            {
                // Children with these names stay visible during login, and every other child of
                // "Container" is set to DisplayStyle.None.
                if (child.name != "giris-kayit" &&
                    child.name != "kayitOlSA" &&
                    child.name != "girisYapSA" &&
                    child.name != "Settings" &&
                    child.name != "taskbar")
                {
                    child.style.display = DisplayStyle.None;
                }
            }
        }
    }

    private void ShowMainContainerElements()
    {
        if (mainContainer != null)
        {
            foreach (var child in mainContainer.Children())
            {
                // Every child except "errorMessage" is made visible, and that includes
                // "giris-kayit"; the lines below hide it and the login panel again afterward, so
                // the order matters.
                if (child.name != "errorMessage")
                {
                    child.style.display = DisplayStyle.Flex;
                }

            }

            if (girisKayitContainer != null)
            {
                girisKayitContainer.style.display = DisplayStyle.None;
                girisYapSekme.style.display = DisplayStyle.None;
            }
        }
    }

    private void SetupButtons(VisualElement root)
    {
        var girisYapButon = root.Q<Button>("girisYapSA");

        if (girisYapButon != null)
            girisYapButon.clicked += OpenGirisYapSekme;
    }

    public void OpenGirisYapSekme()
    {
        KayitOlScript kayitOlScript = GetComponent<KayitOlScript>();

        if (kayitOlScript != null)
        {
            kayitOlScript.CloseKayitOlSekme();
        }

        // Removing the old tree before cloning keeps only one panel in the container, and the
        // handlers attached by SetupInputFields go away with the discarded copy.
        if (girisYapSekme != null)
        {
            CloseGirisYapSekme();
        }

        VisualTreeAsset visualTree = Resources.Load<VisualTreeAsset>(girisYapUxmlFilePath);

        if (visualTree == null)
        {
            Debug.LogError($"UXML file not found: {girisYapUxmlFilePath}");
            return;
        }

        girisYapSekme = visualTree.CloneTree();
        girisKayitContainer.Add(girisYapSekme);

        SetupInputFields();
    }

    private void SetupInputFields()
    {
        if (girisYapSekme == null) return;

        kullaniciAdiInput = girisYapSekme.Q<TextField>("kAdiInput");
        sifreInput = girisYapSekme.Q<TextField>("sifreInput");
        gizleGosterButton = girisYapSekme.Q<Button>("gizle-goster");

        var girisYapButton = girisYapSekme.Q<Button>("girisYapButon");

        if (gizleGosterButton != null)
            gizleGosterButton.clicked += ToggleSifreGizleme;

        if (girisYapButton != null)
            girisYapButton.clicked += HandleGirisYap;

        // A freshly cloned field starts masked, so the flag is reset to match it; otherwise a
        // leftover false flag would make the first toggle set it to true and leave the field
        // masked.
        sifreGizli = true;
        if (sifreInput != null)
            sifreInput.isPasswordField = true;
    }

    private void ToggleSifreGizleme()
    {
        if (sifreInput == null) return;

        sifreGizli = !sifreGizli;
        sifreInput.isPasswordField = sifreGizli;
    }

    private async void HandleGirisYap()
    {
        if (kullaniciAdiInput == null || sifreInput == null) return;

        // Only the username is trimmed; the password is sent exactly as typed, so spaces count.
        string kullaniciAdi = kullaniciAdiInput.value.Trim();
        string sifre = sifreInput.value;

        if (string.IsNullOrEmpty(kullaniciAdi) || string.IsNullOrEmpty(sifre))
        {
            UIManager.Instance.ShowError("Kullanıcı adı ve şifre boş olamaz!");
            return;
        }

        var (success, message, userId, characterId) = await WebRequestManager.Instance.Login(kullaniciAdi, sifre);

        if (success)
        {
            UIManager.Instance.HideError();

            // EquipmentScript later reads "CurrentCharacterId" from these keys, and Save writes
            // them out before the desktop is shown.
            PlayerPrefs.SetInt("CurrentUserId", userId);
            PlayerPrefs.SetInt("CurrentCharacterId", characterId);
            PlayerPrefs.SetString("CurrentUsername", kullaniciAdi);
            PlayerPrefs.Save();

            GirisBasarili();
        }
        else
        {
            UIManager.Instance.ShowError(message);
        }
    }

    private void GirisBasarili()
    {
        ShowMainContainerElements();
    }

    public void CloseGirisYapSekme()
    {
        if (girisYapSekme != null)
        {
            // Clearing the reference lets OpenGirisYapSekme skip the removal when no panel exists.
            girisKayitContainer.Remove(girisYapSekme);
            girisYapSekme = null;
        }
    }
}
