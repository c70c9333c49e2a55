/*
 * Tests of the start screen's login and registration forms, each starting from the fresh scene
 * that GameTest loads and judged by the rendered screen text. The refusal cases check both the
 * errorMessage text and that the form stays open.
 */
using UnityEngine;
using Xunit;

public class LoginTests : GameTest
{
    [Fact]
    public void StartShowsTheLoginFormAndHidesTheDesktop()
    {
        Assert.Contains("#girisYapButon", Screen);
        Assert.Contains("#girisYapSA", Screen);
        Assert.Contains("#kayitOlSA", Screen);
        Assert.Contains("#Settings", Screen);
        Assert.DoesNotContain("#Map", Screen);
        Assert.DoesNotContain("#errorMessage", Screen);
    }

    [Fact]
    public void RegisterBringsBackTheLoginForm()
    {
        Register();
        Assert.DoesNotContain("#kayitOlButon", Screen);
        Assert.Contains("TextField #kAdiInput \"\"", Screen);
    }

    [Fact]
    public void PasswordIsShownAndHiddenOnBothForms()
    {
        foreach (string form in new[] { "girisYapSA", "kayitOlSA" })
        {
            Player.Click(form);
            Player.Type("sifreInput", "abc");
            // While hidden, the field shows one asterisk per character, and gizle-goster toggles
            // between that and the typed text on either form.
            Assert.Contains("#sifreInput \"***\"", Screen);
            Player.Click("gizle-goster");
            Assert.Contains("#sifreInput \"abc\"", Screen);
            Player.Click("gizle-goster");
            Assert.Contains("#sifreInput \"***\"", Screen);
        }
    }

    [Fact]
    public void LoginShowsTheDesktopButtons()
    {
        Login();
        foreach (string button in new[] { "#Map", "#Inventory", "#Stats", "#Equipment", "#OpenVoteMenu", "#Posta" })
        {
            Assert.Contains(button, Screen);
        }
        Assert.DoesNotContain("#girisYapButon", Screen);
    }

    [Fact]
    public void RegisterRefusesAnEmptyFieldAndATakenName()
    {
        Player.Click("kayitOlSA");
        Player.Click("kayitOlButon");
        ShowError("Tüm alanlarýn doldurulmasý gereklidir!");

        // Every field except the profession dropdown is filled, and the same message must come
        // back.
        Fill("meslegi_yok", "gizli");
        Player.Type("karakterAdiInput", "Mesleksiz");
        Player.Click("kayitOlButon");
        // Settle lets any pending request end, so the checks below see the final screen.
        Player.Settle();
        ShowError("Tüm alanlarýn doldurulmasý gereklidir!");
        Assert.Contains("#kayitOlButon", Screen);

        // A second account with a username that is already registered must be refused by the
        // server.
        string username = Register();
        Player.Click("kayitOlSA");
        Fill(username, "başka");
        Player.Type("karakterAdiInput", "Diğer");
        Player.Type("meslekDropdown", "Büyücü");
        Player.Click("kayitOlButon");
        ShowError("Bu kullanıcı adı zaten alınmış!");
        Assert.Contains("#kayitOlButon", Screen);
    }

    [Fact]
    public void LoginRefusesEmptyFieldsAndAWrongPassword()
    {
        Player.Click("girisYapButon");
        // Empty fields are refused with their own message, which is distinct from the server's
        // wrong-password one.
        ShowError("Kullanıcı adı ve şifre boş olamaz!");

        Fill(Register(), "yanlış");
        Player.Click("girisYapButon");
        ShowError("Kullanıcı adı veya şifre hatalı!");
        Assert.DoesNotContain("#Map", Screen);
    }
}
