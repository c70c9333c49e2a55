/*
 * Base for the UI tests: the constructor makes sure GameServer is listening, loads a fresh scene
 * and runs one frame, and Dispose unloads it. The helpers wait on the text that Player.Screen
 * renders, and Register and Login fill the real forms with a new account each time.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test loads the scene that start/ loads and plays it through the player, against the server stand-in.
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// The server is started once for the whole run, and parallel runs are disabled above because
    /// this server and the scene are shared.
    /// </summary>
    private static readonly Lazy<object> server = new Lazy<object>(() => GameServer.Start());
    private static int users;

    protected GameTest()
    {
        _ = server.Value;
        Player.UnloadScene();
        GameStart.LoadScene();
        Player.Frame();
    }

    public void Dispose()
    {
        Player.UnloadScene();
    }

    protected static VisualElement Root => UnityEngine.Object.FindFirstObjectByType<UIDocument>().rootVisualElement;

    protected static string Screen => Player.Screen();

    protected static void Until(Func<bool> condition)
    {
        Assert.True(Player.WaitUntil(condition), Screen);
    }

    protected static void UntilShown(string text)
    {
        Until(() => Screen.Contains(text));
    }

    protected static void Fill(string username, string password)
    {
        Player.Type("kAdiInput", username);
        Player.Type("sifreInput", password);
    }

    protected static string Register()
    {
        // The counter and the tick count keep names unique, because the server refuses a username
        // that is already taken.
        string username = "oyuncu" + ++users + "_" + Environment.TickCount;
        Player.Click("kayitOlSA");
        Fill(username, "gizli");
        Player.Type("karakterAdiInput", "Kahraman");
        Player.Type("meslekDropdown", "Savaşçı");
        Player.Click("kayitOlButon");
        UntilShown("#girisYapButon");
        return username;
    }

    protected static void Login()
    {
        Fill(Register(), "gizli");
        Player.Click("girisYapButon");
        UntilShown("#Map");
    }

    protected static void ShowError(string message)
    {
        UntilShown($"Label #errorMessage \"{message}\"");
    }

    protected static int Count(string text)
    {
        // Splitting on the text gives one more piece than there are matches, so two matches give
        // three pieces.
        return Screen.Split(text).Length - 1;
    }

    protected static VisualElement Front => Root.Children().Last();
}
