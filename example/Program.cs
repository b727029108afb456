// Хост сцены входа: собирает сцену, как ее держит Unity, крутит кадры и выполняет команды со входа.
// Запуск: Example [ПОРТ] [manual|facebook]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the scene once per run and keeps every created GameObject reachable by name, so Host can
/// type into or click the object a command names.
/// </summary>
public static class Scene
{
    public static Login login;
    /// <summary>
    /// Keys are case-sensitive, so the objects Login and login are separate entries; a repeated
    /// name would overwrite the older entry.
    /// </summary>
    public static Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();

    /// <summary>
    /// Order matters: Reset must reload PlayerPrefs before Prefs.Awake reads them, and Fox and
    /// Prefs exist before Login, so their Instance fields are set when Login's Awake runs.
    /// AddComponent runs Awake at once, so Login's Awake sees none of the fields assigned below;
    /// they are all in place by its Start in the first Frame.
    /// </summary>
    public static void Build(int port, string mode)
    {
        Engine.Reset();
        // Cleared together with the engine so positions, which count entries here, restart at
        // zero.
        objects.Clear();
        GameObject fox = Obj("Fox", null);
        fox.AddComponent<Fox>().port = port;
        fox.AddComponent<Prefs>();
        Obj("GAnalytics", null).AddComponent<GAnalytics>();
        Login l = login = Obj("Login", null).AddComponent<Login>();
        l.reff = Obj("reff", null);
        l.text = Obj("text", null).AddComponent<TextMesh>();
        l.bt_offline = Button("bt_offline", null);
        // Starts hidden; SetActive records off bt_offline in the freshly cleared log.
        l.bt_offline.SetActive(false);
        l.provs = Obj("provs", null);
        // With provs inactive, all its children are inactive in the hierarchy: Raycast skips their
        // colliders and Frame runs none of their scripts until provs is switched on.
        l.provs.SetActive(false);
        l.socialUIPack = Obj("socialUIPack", l.provs);
        l.bt_vk = Button("bt_vk", l.socialUIPack);
        l.bt_fb = Button("bt_fb", l.socialUIPack);
        l.bt_gplus = Button("bt_gplus", l.socialUIPack);
        // Hidden on its own, so it stays off even after provs is shown.
        l.bt_gplus.SetActive(false);
        l.bt_gameCenter = Button("bt_gameCenter", l.socialUIPack);
        l.bt_guest = Button("bt_guest", l.provs);
        l.nameGuestInput = Obj("guest", l.provs).AddComponent<InputField>();
        l.iName = Obj("name", l.provs).AddComponent<InputField>();
        l.iLogin = Obj("login", l.provs).AddComponent<InputField>();
        l.iPass = Obj("pass", l.provs).AddComponent<InputField>();
        l.error_name = Obj("error_name", l.provs).AddComponent<TextMesh>();
        l.error_login = Obj("error_login", l.provs).AddComponent<TextMesh>();
        l.error_pass = Obj("error_pass", l.provs).AddComponent<TextMesh>();
        l.bt_mreg = Button("bt_mreg", l.provs);
        // Only bt_mreg and bt_mlog get an Animator.
        l.bt_mreg.AddComponent<Animator>();
        l.bt_mlog = Button("bt_mlog", l.provs);
        l.bt_mlog.AddComponent<Animator>();
        l.bt_mguest = Button("bt_mguest", l.provs);
        Color[] colors = { new Color(1, 0, 0, 1), new Color(0, 1, 0, 1), new Color(0, 0, 1, 1) };
        l.Avatars = new SpriteRenderer[3];
        l.SelectSprite = new GameObject[3];
        // Index i ties object avatar i, its renderer in Avatars[i] and its child select i in
        // SelectSprite[i].
        for (int i = 0; i < 3; i++)
        {
            GameObject avatar = Button("avatar" + i, l.provs);
            l.Avatars[i] = avatar.AddComponent<SpriteRenderer>();
            // A solid texture of its own colour for each avatar, so the three sprites differ.
            l.Avatars[i].sprite = new Sprite { texture = Blank(colors[i]) };
            l.SelectSprite[i] = Obj("select" + i, avatar);
        }
        l.def = Blank(new Color(1, 1, 1, 1));
        l.scene = "main_menu";
        // Any mode other than manual or facebook, including the empty default, leaves both flags
        // false.
        l.isManual = mode == "manual";
        l.isFacebook = mode == "facebook";
    }

    /// <summary>
    /// x equals the number of names registered before, e.g. Fox 0, GAnalytics 1, Login 2, reff 3;
    /// distinct positions let a click pick exactly one collider. The parent link does not change
    /// the position.
    /// </summary>
    static GameObject Obj(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        go.transform.position = new Vector3(objects.Count, 0, 0);
        objects[name] = go;
        return go;
    }

    static GameObject Button(string name, GameObject parent)
    {
        GameObject go = Obj(name, parent);
        // Without the collider, Physics2D.Raycast would not find the object.
        go.AddComponent<Collider2D>();
        return go;
    }

    // пустая картинка-заглушка одного цвета
    static Texture2D Blank(Color color)
    {
        // 8 by 8 gives 64 pixels, the count filled below.
        Texture2D t = new Texture2D(8, 8);
        t.SetPixels(Enumerable.Repeat(color, 64).ToArray());
        return t;
    }
}

public static class Host
{
    // type name|login|pass|guest ТЕКСТ, click ОБЪЕКТ, wait СЕКУНДЫ, account vk|fb|gplus|gamecenter ID ФОТО|-- ИМЯ...
    public static void Run(string line)
    {
        string[] w = line.Split(' ');
        string rest = string.Join(" ", w.Skip(2));
        switch (w[0])
        {
            case "type":
                // No frame runs here; the scene sees the new text on the next click or wait.
                Scene.objects[w[1]].GetComponent<InputField>().text = rest;
                break;
            case "click":
                // Points at the object's own position and presses for exactly one Frame, which
                // clears down afterwards; a click on an inactive object hits nothing.
                Input.mousePosition = Scene.objects[w[1]].transform.position;
                Input.down = true;
                Engine.Frame();
                break;
            case "wait":
                // Game time grows 0.05 per frame, so wait 1 runs about 20 frames. The loop stops
                // early once a level is loaded, and since only Reset clears loadedLevel, later
                // waits run no frames.
                float end = Time.time + float.Parse(w[1], CultureInfo.InvariantCulture);
                while (Time.time < end && Application.loadedLevel == null)
                {
                    Engine.Frame();
                }
                break;
            case "account":
                // E.g. account vk 42 -- Ivan Petrov signs in id 42 with no photo and the name Ivan
                // Petrov, replacing any earlier vk account; fewer than four words throws.
                Accounts.signedIn[w[1]] = new Account { id = w[2], photo = w[3] == "--" ? string.Empty : w[3], name = string.Join(" ", w.Skip(4)) };
                if (w[1] == "gplus") GooglePlayConnection.Instance.Connect();//плагин сам соединяется при входе
                if (w[1] == "gamecenter") mt.isGameCenter = true;//Game Center уже впустил игрока
                break;
        }
    }

    static void Main(string[] args)
    {
        // Defaults are port 9933 and an empty mode; a port that is not a number throws before the
        // scene is built.
        Scene.Build(args.Length > 0 ? int.Parse(args[0]) : 9933, args.Length > 1 ? args[1] : string.Empty);
        string line;
        // Commands run one by one until the input ends.
        while ((line = Console.ReadLine()) != null)
        {
            Run(line);
        }
    }
}
