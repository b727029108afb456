/*
 * Talks to the game server through a SmartFox client: requests are SFSObjects sent under a command
 * name, and answers come back through OnResponse, which stores them in static fields and raises
 * events. Awake creates the client and registers both listeners, and Update pumps ProcessEvents,
 * so the handlers run inside that frame's Update. Connection has to succeed before requests are
 * sent. Settings changed offline live in Prefs: they are resent after every me answer and dropped
 * from Prefs once the server acknowledges them.
 */
using System;
using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Entities.Data;
using UnityEngine;

// Клиент игрового сервера SmartFox: соединение, вход, регистрация, профиль, настройки, чемпионаты
public class Fox : MonoBehaviour
{
    /// <summary>
    /// Set by the last Fox to wake; the static Send and every static request method go through it,
    /// so they need a Fox in the scene.
    /// </summary>
    public static Fox Instance;
    public string host = "127.0.0.1";
    /// <summary>
    /// Program sets this after Awake has already run, which works because only Connection reads it.
    /// </summary>
    public int port = 9933;
    SmartFox sfs;

    public static bool forceGuest;
    public static bool isReciveDataSave;
    public static bool isLoginUser;
    public static string loginUser;
    public static string passUser;

    //ответы сервера
    public static SFSObject me;
    public static SFSObject dataSave;
    public static SFSObject scoreChamp;
    public static SFSObject currentChamp;

    public event Action<bool> OnConnectionToServer;
    public event Action<SFSObject> OnLoginAction;
    public event Action OnReciveMe;
    public event Action OnReciveDataSave;
    public event Action OnGetPref;
    public event Action OnGetCurrentChamp;

    void Awake()
    {
        Instance = this;
        sfs = new SmartFox();
        // Handlers get the success flag as true or false from the connection result.
        sfs.AddEventListener(SFSEvent.CONNECTION, e => OnConnectionToServer?.Invoke((bool)e.Params["success"]));
        sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnResponse);
    }

    void Update()
    {
        // Without this pump, connection results and responses stay queued and never reach the
        // handlers.
        sfs.ProcessEvents();
    }

    public void Connection()
    {
        sfs.Connect(host, port);
    }

    public static void Send(string cmd, SFSObject data)
    {
        Instance.sfs.Send(new ExtensionRequest(cmd, data));
    }

    /// <summary>
    /// pairs alternate key and value, e.g. (login, id, pass, p) gives {login: id, pass: p}; no
    /// pairs gives an empty object, and an odd count throws on the missing value. Calls with only a
    /// command name, such as Send("me"), land here with an empty array.
    /// </summary>
    static void Send(string cmd, params string[] pairs)
    {
        SFSObject data = SFSObject.NewInstance();
        for (int i = 0; i < pairs.Length; i += 2)
        {
            data.PutUtfString(pairs[i], pairs[i + 1]);
        }
        Send(cmd, data);
    }

    public static void Login(string id, string pass)
    {
        Send("login", "login", id, "pass", pass);
    }

    public static void Registration(string id, string pass, string name, byte[] photo, string email, string loginID)
    {
        SFSObject data = SFSObject.NewInstance();
        data.PutUtfString("login", id);
        data.PutUtfString("pass", pass);
        data.PutUtfString("name", name);
        data.PutByteArray("photo", photo);
        data.PutUtfString("email", email);
        data.PutUtfString("loginID", loginID);
        Send("reg", data);
    }

    public static void LogOutUser()
    {
        // Cleared before sending, whatever the server does with the request.
        isLoginUser = false;
        Send("logout");
    }

    public static void LoadMe()
    {
        Send("me");
    }

    public void GetPref()
    {
        Send("getpref");
    }

    public static void GetScoreChamp(int type)
    {
        SFSObject data = SFSObject.NewInstance();
        data.PutInt("type", type);
        Send("scorechamp", data);
    }

    public static void GetCurrentChamp()
    {
        Send("currentchamp");
    }

    void OnResponse(BaseEvent e)
    {
        // An unknown cmd matches no case and is ignored.
        SFSObject data = (SFSObject)e.Params["params"];
        switch ((string)e.Params["cmd"])
        {
            case "login":
                OnLoginAction?.Invoke(data);
                break;
            case "me":
                me = data;
                //отправляем настройки, измененные без сети
                foreach (KeyValuePair<string, string> pref in Prefs.Instance.prefs)
                {
                    // Each pending setting goes out once per me answer and leaves Prefs only when
                    // its setpref acknowledgement arrives in a later OnResponse call, so this loop
                    // never sees the dictionary change.
                    Send("setpref", "key", pref.Key, "value", pref.Value);
                }
                OnReciveMe?.Invoke();
                break;
            case "datasave":
                dataSave = data;
                isReciveDataSave = true;
                OnReciveDataSave?.Invoke();
                break;
            case "setpref":
                // The acknowledged key is dropped and the rest is saved at once, so a restart
                // resends only unacknowledged settings.
                Prefs.Instance.prefs.Remove(data.GetUtfString("key"));
                Prefs.Instance.Save();
                break;
            case "getpref":
                foreach (string key in data.GetKeys())
                {
                    // Server values overwrite the local PlayerPrefs key by key before OnGetPref
                    // fires.
                    PlayerPrefs.SetString(key, data.GetUtfString(key));
                }
                OnGetPref?.Invoke();
                break;
            case "scorechamp":
                // Stored without an event; callers read scoreChamp themselves.
                scoreChamp = data;
                break;
            case "currentchamp":
                currentChamp = data;
                OnGetCurrentChamp?.Invoke();
                break;
            case "ligas":
                Ligas.Instance.ligas = data;
                break;
        }
    }
}
