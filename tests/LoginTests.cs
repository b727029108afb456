/*
 * Drives the login scene end to end against a local Server. Each test builds the scene with
 * Scene.Build and feeds it Host.Run commands (wait, click, type, account). It then checks
 * Engine.log, the server's request log and stored users, PlayerPrefs and Application.loadedLevel.
 * xUnit makes a new instance per test, so each test gets its own server and its own fresh device
 * from the constructor. Later starts within one test reuse that server and prefs file, which is
 * how saved autologin is exercised. FreshDevice mid-test resets only client state, so server users
 * survive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

// Сцена из хоста примера, команды те же, что вводит человек; у каждого теста свой сервер и свой файл PlayerPrefs
public class LoginTests
{
    /// <summary>
    /// One server per test instance; Start passes its port to the scene, and its log and users are
    /// inspected after each flow.
    /// </summary>
    Server server = new Server(0);

    public LoginTests()
    {
        FreshDevice();
    }

    static void FreshDevice()
    {
        // A new random prefs file per device means no saved lang, autologin or prefs carry over;
        // the server is not touched here.
        PlayerPrefs.path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        // Resets engine state, signed-in provider accounts, language and platform flags, so the
        // device starts signed out, English, without Google Play or Game Center.
        Engine.Reset();
        Accounts.signedIn.Clear();
        Application.systemLanguage = SystemLanguage.English;
        mt.isGplus = false;
        mt.isGameCenter = false;
    }

    List<string> Start(string mode, params string[] commands)
    {
        return Start(server.port, mode, commands);
    }

    static List<string> Start(int port, string mode, params string[] commands)
    {
        // Commands run in order after the build. Engine.log is returned itself, not copied, so
        // tests can keep asserting on the same list after further Host.Run calls.
        Scene.Build(port, mode);
        foreach (string command in commands)
        {
            Host.Run(command);
        }
        return Engine.log;
    }

    // следующий запуск: первым запросом на сервер входит login, и грузится main_menu
    void LaterStartSignsIn(string login, string mode, params string[] commands)
    {
        // Cleared first so server.log[0] is this start's first request rather than one from the
        // previous run.
        server.log.Clear();
        Start(mode, commands);
        Assert.Equal("login " + login, server.log[0]);
        Assert.Equal("main_menu", Application.loadedLevel);
    }

    // картинка в файле, адрес file://
    static string Photo(int width, int height, out string path)
    {
        Texture2D t = new Texture2D(width, height);
        // Colour varies with i % 7 so the image is not uniform; for example pixel 8 gets red 1/7.
        t.SetPixels(Enumerable.Range(0, width * height).Select(i => new Color(i % 7 / 7f, 0.5f, 1, 1)).ToArray());
        path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
        File.WriteAllBytes(path, t.EncodeToPNG());
        return "file://" + path;
    }

    static string[] Texts(List<string> log)
    {
        // Keeps only on-screen status texts, so their order can be compared exactly.
        return log.Where(l => l.StartsWith("text ")).ToArray();
    }

    [Fact]
    public void StartConnectsAndSpeaksTheChosenLanguage()
    {
        PlayerPrefs.SetString("lang", "Eng");
        // The expected order is provider buttons hidden, reff hidden, then providers shown once
        // connected.
        List<string> log = Start("", "wait 6");
        Assert.Equal(new[] { "text Connecting to the server...", "text Connected" }, Texts(log));
        Assert.Equal(new[] { "off provs", "off reff", "on provs" }, log.Where(l => l.EndsWith(" reff") || l.EndsWith(" provs")));

        // Same prefs file, so the next Start reads the changed lang key.
        PlayerPrefs.SetString("lang", "Rus");
        Assert.Contains("text Соединение установлено", Start("", "wait 6"));

        // Empty lang falls back to the system language: Russian yields Russian text, German yields
        // English.
        PlayerPrefs.SetString("lang", string.Empty);
        Application.systemLanguage = SystemLanguage.Russian;
        Assert.Contains("text Соединение установлено", Start("", "wait 6"));
        Application.systemLanguage = SystemLanguage.German;
        Assert.Contains("text Connected", Start("", "wait 6"));
    }

    [Fact]
    public void WithoutServerRetriesOnceThenOffersOffline()
    {
        // Binding port 0 and stopping at once yields a port with nothing listening, so connecting
        // fails.
        TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        int port = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();

        List<string> log = Start(port, "", "wait 6");
        Assert.Equal(new[] { "text Connecting to the server...", "text No connection to the server" }, Texts(log));
        Assert.DoesNotContain("on provs", log);
        Assert.Equal("on bt_offline", log.Last());
        // countToConnect stays at 2 even after extra waiting, so there is one retry and no third
        // attempt.
        Host.Run("wait 10");
        Assert.Equal(2, Scene.login.countToConnect);

        Host.Run("click bt_offline");
        Assert.Equal("main_menu", Application.loadedLevel);
    }

    [Fact]
    public void AvatarsAndFormErrors()
    {
        List<string> log = Start("", "wait 6", "click avatar1", "click avatar2");
        // Indices are zero-based: clicking avatar2 last selects Avatars[2], and only the third
        // marker is active.
        Assert.Same(Scene.login.Avatars[2].sprite, Scene.login.selectedAvatar);
        Assert.Equal(new[] { false, false, true }, Scene.login.SelectSprite.Select(s => s.activeSelf));

        // Expected result: name and password flagged, login not, and the button's error trigger
        // logged.
        Host.Run("type name ab");
        Host.Run("type login abc");
        Host.Run("type pass 1234");
        Host.Run("click bt_mreg");
        Assert.True(Scene.login.error_name.gameObject.activeSelf);
        Assert.False(Scene.login.error_login.gameObject.activeSelf);
        Assert.True(Scene.login.error_pass.gameObject.activeSelf);
        Assert.Contains("trigger bt_mreg error", log);

        // Sign-in with login ab also fails locally; the empty server.log shows invalid forms never
        // send a request.
        Host.Run("type login ab");
        Host.Run("type pass 12345");
        Host.Run("click bt_mlog");
        Assert.Contains("trigger bt_mlog error", log);
        Host.Run("wait 5");
        Assert.Empty(server.log);
    }

    [Fact]
    public void GuestSignsUpAndEntersTheMenu()
    {
        // The guest name with / : % characters is expected to be stored as FoxHunter.
        List<string> log = Start("", "wait 6", "click avatar2", "type guest Fox/Hun:ter%", "click bt_guest", "wait 20");

        User user = server.users.Values.Single();
        Assert.True(user.guest);
        Assert.Equal("FoxHunter", user.name);
        Assert.Equal(Scene.login.Avatars[2].sprite.texture.EncodeToPNG(), user.photo);
        // Guest order: registration, a logout, then login and profile fetch.
        Assert.Equal(new[] { "reg guest1", "logout -", "login guest1", "me guest1" }, server.log.Take(4));
        Assert.Contains("ligas guest1", server.log);
        Assert.Contains("analytics login guest", log);
        Assert.Equal("main_menu", Application.loadedLevel);
        // autologin remembers the provider, which LaterStartSignsIn relies on.
        Assert.Equal("guest", PlayerPrefs.GetString("autologin"));
    }

    [Fact]
    public void LaterStartSignsInBySavedProvider()
    {
        Start("", "wait 6", "type guest Ann", "click bt_guest", "wait 20");
        LaterStartSignsIn("guest1", "", "wait 20");

        // New client, same server: the guest stays, so two users exist at the end.
        FreshDevice();
        Start("manual", "wait 6", "type name Ann", "type login ann", "type pass secret", "click bt_mreg", "wait 20");
        Assert.Equal("main_menu", Application.loadedLevel);
        LaterStartSignsIn("ann", "manual", "wait 20");
        Assert.Equal(2, server.users.Count);
    }

    [Fact]
    public void ManualSignUpAndSignInErrors()
    {
        Start("manual", "wait 6", "type name Ann", "type login ann", "type pass secret", "click bt_mreg", "wait 20");
        Assert.Equal("main_menu", Application.loadedLevel);
        Assert.Equal("Ann", server.users["ann"].name);

        FreshDevice();
        // Registering an existing login fails and the provider buttons come back.
        List<string> log = Start("manual", "wait 6", "type name Bob", "type login ann", "type pass secret", "click bt_mreg", "wait 5");
        Assert.Equal("text Такой пользователь уже есть", Texts(log).Last());
        Assert.Equal("on provs", log.Last(l => l.EndsWith(" provs")));

        // Same login with a wrong password, then an unknown login; each gives its own message, and
        // no level is ever loaded.
        Host.Run("type pass wrong1");
        Host.Run("click bt_mlog");
        Host.Run("wait 5");
        Assert.Equal("text Wrong login or password", Texts(log).Last());
        Assert.Equal("on provs", log.Last(l => l.EndsWith(" provs")));

        Host.Run("type login nobody");
        Host.Run("click bt_mlog");
        Host.Run("wait 5");
        Assert.Equal("text User not found", Texts(log).Last());
        Assert.Equal("on provs", log.Last(l => l.EndsWith(" provs")));
        Assert.Null(Application.loadedLevel);
    }

    [Fact]
    public void AutoLoginErrorsReRegisterOrRefuseTheGuest()
    {
        Start("", "wait 6", "type guest Ann", "click bt_guest", "wait 20");
        server.users.Clear();//сервер перезапущен, пользователя нет
        // Saved autologin now meets User not found and registers a new guest, which is guest2
        // rather than guest1.
        List<string> log = Start("", "wait 20");
        Assert.Contains("text User not found", log);
        Assert.Equal("main_menu", Application.loadedLevel);
        Assert.Equal("guest2", server.users.Values.Single().login);

        // A wrong saved passto makes guest autologin fail outright instead of re-registering.
        PlayerPrefs.SetString("passto", "wrong");
        log = Start("", "wait 20");
        Assert.Equal("text Guest sign-in is not available", Texts(log).Last());
        Assert.Equal("on provs", log.Last(l => l.EndsWith(" provs")));
        Assert.Null(Application.loadedLevel);
    }

    [Fact]
    public void PendingPrefsSyncBeforeTheServerSettingsLoad()
    {
        // Pending prefs wait in PlayerPrefs as JSON. Sign-in must push them, clear the local queue
        // to {}, and only then load server settings.
        PlayerPrefs.SetString("prefs", "{\"music\":\"0\",\"sound\":\"1\"}");
        List<string> log = Start("", "wait 6", "type guest Ann", "click bt_guest", "wait 20");

        Assert.Contains("text Синхрониация действий: 0 % ", log);
        Assert.Contains("text Синхрониация действий: 100 % ", log);
        Assert.Equal(new Dictionary<string, string> { { "music", "0" }, { "sound", "1" } }, server.users["guest1"].prefs);
        Assert.Empty(Prefs.Instance.prefs);
        Assert.Equal("{}", PlayerPrefs.GetString("prefs"));
        // The first getpref coming after the last setpref shows every push finished before
        // settings were read.
        Assert.True(server.log.IndexOf("getpref guest1") > server.log.LastIndexOf("setpref guest1"));
        Assert.Equal("1", PlayerPrefs.GetString("sound"));
        Assert.Equal("main_menu", Application.loadedLevel);
    }

    [Fact]
    public void VkSignsUpWithPhotoAndLaterSignsIn()
    {
        string photo = Photo(20, 20, out string path);
        // Account command: provider, id, photo URL, then display name; vk 77 becomes login
        // vk_id77.
        Start("", "wait 6", "account vk 77 " + photo + " Ivan Petrov", "click bt_vk", "wait 20");
        User user = server.users["vk_id77"];
        Assert.Equal("Ivan Petrov", user.name);
        Assert.Equal(File.ReadAllBytes(path), user.photo);
        Assert.Equal("main_menu", Application.loadedLevel);

        LaterStartSignsIn("vk_id77", "", "wait 20");

        // Clearing signedIn drops the provider session, so the saved VK autologin fails and the
        // provider buttons reappear.
        Accounts.signedIn.Clear();
        List<string> log = Start("", "wait 20");
        Assert.Equal("text VK sign-in failed", Texts(log).Last());
        Assert.Equal("on provs", log.Last(l => l.EndsWith(" provs")));
    }

    [Fact]
    public void FacebookCropsThePhotoSquare()
    {
        // A 40x30 photo is expected to be stored as 30x30, a square of the shorter side.
        Start("", "wait 6", "account fb 5 " + Photo(40, 30, out _) + " Anna", "click bt_fb", "wait 20");
        Texture2D t = new Texture2D(0, 0);
        t.LoadImage(server.users["fb_id5"].photo);
        Assert.Equal((30, 30), (t.width, t.height));
        Assert.Equal("main_menu", Application.loadedLevel);

        FreshDevice();
        // Clicking Facebook with no signed-in account returns to the provider buttons.
        List<string> log = Start("", "wait 6", "click bt_fb", "wait 5");
        Assert.Equal("on provs", log.Last(l => l.EndsWith(" provs")));

        FreshDevice();
        // Autologin was wiped, yet starting in facebook mode with the account present signs in as
        // the existing fb_id5.
        LaterStartSignsIn("fb_id5", "facebook", "account fb 5 -- Anna", "wait 20");
    }

    [Fact]
    public void GooglePlayShowsItsButtonSignsUpAndLaterSignsIn()
    {
        // The gplus account makes bt_gplus appear in the log.
        List<string> log = Start("", "wait 6", "account gplus 42 -- Oleg");
        Assert.Contains("on bt_gplus", log);
        Host.Run("click bt_gplus");
        Host.Run("wait 20");
        Assert.Equal("Oleg", server.users["g_id42"].name);
        Assert.Equal("main_menu", Application.loadedLevel);

        // The flag is cleared before restarting; the later start must still sign in as g_id42.
        mt.isGplus = false;
        LaterStartSignsIn("g_id42", "", "account gplus 42 -- Oleg", "wait 20");
    }

    [Fact]
    public void GameCenterSignsUpWithItsPhoto()
    {
        string photo = Photo(16, 16, out string path);
        Start("", "wait 6", "account gamecenter G:1 " + photo + " Kate");
        // Game Center sign-up is started by setting prov and evt and calling LoadGameCenter
        // directly, with no button click.
        Scene.login.prov = "gameCenter";
        Scene.login.evt = "reg";
        Scene.login.LoadGameCenter();
        Host.Run("wait 20");
        // The id G:1 appears as G_1 in the login gios_idG_1.
        User user = server.users["gios_idG_1"];
        Assert.Equal("Kate", user.name);
        Assert.Equal(File.ReadAllBytes(path), user.photo);
        Assert.Equal("main_menu", Application.loadedLevel);

        LaterStartSignsIn("gios_idG_1", "", "account gamecenter G:1 -- Kate", "wait 20");
    }

    [Fact]
    public void BrokenPhotoUrlRegistersWithoutPhoto()
    {
        Start("", "wait 6", "account vk 9 file:///nonexistent/photo.png Ivan", "click bt_vk", "wait 20");
        // An unreadable photo URL still registers the user, with an empty photo.
        Assert.Empty(server.users["vk_id9"].photo);
        Assert.Equal("main_menu", Application.loadedLevel);
    }
}
