/*
 * Opens a registration form inside the giris-kayit container, checks it and submits it through
 * WebRequestManager.Register. Start finds the container and hooks the kayitOlSA button to
 * OpenKayitOlSekme. That method closes GirisYapScript's login form, replaces any earlier form with
 * a fresh clone and wires its fields. A successful registration closes this form and opens the
 * login form; errors go through UIManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Firebase.Database;

public class KayitOlScript : MonoBehaviour
{
    [SerializeField]
    private string kayitOlUxmlFilePath = "UI/KayitOlSekme";

    private VisualElement kayitOlSekme;
    private VisualElement girisKayitContainer;
    private TextField kullaniciAdiInput;
    private TextField karakterAdiInput;
    private TextField sifreInput;
    private Button gizleGosterButton;
    private DropdownField meslekDropdown;
    /// <summary>
    /// Tracks whether the password is masked; it is reset to true each time a form is wired.
    /// </summary>
    private bool sifreGizli = true;

    private void Start()
    {
        var document = GetComponent<UIDocument>();
        if (document == null)
        {
            Debug.LogError("UIDocument is not assigned!");
            return;
        }

        var root = document.rootVisualElement;

        // giris-kayit container'ý bul
        girisKayitContainer = root.Q<VisualElement>("giris-kayit");
        if (girisKayitContainer == null)
        {
            Debug.LogError("giris-kayit container not found!");
            return;
        }

        SetupButtons(root);
    }

    private void SetupButtons(VisualElement root)
    {
        var kayitOlSAButton = root.Q<Button>("kayitOlSA");
        if (kayitOlSAButton != null)
        {
            kayitOlSAButton.clicked += OpenKayitOlSekme;
        }
    }

    public void OpenKayitOlSekme()
    {
        var girisYapScript = GetComponent<GirisYapScript>();
        if (girisYapScript != null)
        {
            girisYapScript.CloseGirisYapSekme();
        }

        // Keeps only one form in the container by removing the old clone before adding a new one.
        if (kayitOlSekme != null)
        {
            CloseKayitOlSekme();
        }

        var kayitOlAsset = Resources.Load<VisualTreeAsset>(kayitOlUxmlFilePath);
        if (kayitOlAsset == null)
        {
            Debug.LogError($"UXML file not found: {kayitOlUxmlFilePath}");
            return;
        }

        kayitOlSekme = kayitOlAsset.CloneTree();
        girisKayitContainer.Add(kayitOlSekme);

        SetupInputFields();
    }

    private void SetupInputFields()
    {
        if (kayitOlSekme == null) return;

        kullaniciAdiInput = kayitOlSekme.Q<TextField>("kAdiInput");
        karakterAdiInput = kayitOlSekme.Q<TextField>("karakterAdiInput");
        sifreInput = kayitOlSekme.Q<TextField>("sifreInput");
        meslekDropdown = kayitOlSekme.Q<DropdownField>("meslekDropdown");
        gizleGosterButton = kayitOlSekme.Q<Button>("gizle-goster");
        var kayitOlButton = kayitOlSekme.Q<Button>("kayitOlButon");

        if (meslekDropdown != null)
        {
            // The starting value is not one of the choices, so HandleKayitOl rejects the form
            // until the user picks a profession.
            meslekDropdown.choices = new List<string> { "Savaşçı", "Büyücü" };
            meslekDropdown.value = "Meslek Seçiniz";
        }

        if (gizleGosterButton != null)
        {
            gizleGosterButton.clicked += ToggleSifreGizleme;
        }

        if (kayitOlButton != null)
        {
            kayitOlButton.clicked += HandleKayitOl;
        }

        if (sifreInput != null)
        {
            sifreInput.isPasswordField = true;
            sifreGizli = true;
        }
    }

    private void ToggleSifreGizleme()
    {
        if (sifreInput == null) return;

        sifreGizli = !sifreGizli;
        sifreInput.isPasswordField = sifreGizli;
    }

    private async void HandleKayitOl()
    {
        // Returns without a message if any field was not found in the cloned form.
        if (kullaniciAdiInput == null || karakterAdiInput == null || sifreInput == null || meslekDropdown == null)
        {
            return;
        }

        // Only the username is trimmed; the character name and password are sent as typed.
        string kullaniciAdi = kullaniciAdiInput.value.Trim();
        string karakterAdi = karakterAdiInput.value;
        string sifre = sifreInput.value;
        string meslek = meslekDropdown.value;

        // Catches empty fields and the placeholder profession; leaving the dropdown at "Meslek
        // Seçiniz" fails the Contains check and shows the error.
        if (string.IsNullOrEmpty(kullaniciAdi) ||
            string.IsNullOrEmpty(karakterAdi) ||
            string.IsNullOrEmpty(sifre) ||
            string.IsNullOrEmpty(meslek) ||
            !meslekDropdown.choices.Contains(meslek))
        {
            UIManager.Instance.ShowError("Tüm alanlarýn doldurulmasý gereklidir!");
            return;
        }

        // Kayýt isteðini gönder
        var (success, message) = await WebRequestManager.Instance.Register(kullaniciAdi, karakterAdi, sifre, meslek);

        if (success)
        {
            // Clears any earlier error before swapping this form for the login form.
            UIManager.Instance.HideError();
            CloseKayitOlSekme();

            // Baþarýlý kayýt sonrasý giriþ sekmesini aç
            var girisYapScript = GetComponent<GirisYapScript>();
            if (girisYapScript != null)
            {
                girisYapScript.OpenGirisYapSekme();
            }
        }
        else
        {
            // Shows the message returned by Register and leaves the form open for another attempt.
            UIManager.Instance.ShowError(message);
        }
    }

    public void CloseKayitOlSekme()
    {
        // Does nothing when no form is open.
        if (kayitOlSekme != null)
        {
            girisKayitContainer.Remove(kayitOlSekme);
            kayitOlSekme = null;
        }
    }
}
