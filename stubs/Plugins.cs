// Заглушки плагинов: вход через VK, Facebook, Google Play и Game Center (Stan's Assets), MiniJSON, ME.MSocial
// и сервис аналитики. Вход проходит только для аккаунта, который хост залогинил (Accounts), иначе отказ.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

public class Account
{
    public string id;
    public string photo;
    public string name;
}

public static class Accounts
{
    // "vk", "fb", "gplus", "gamecenter"
    public static Dictionary<string, Account> signedIn = new Dictionary<string, Account>();

    public static Account Get(string service)
    {
        return signedIn.TryGetValue(service, out Account account) ? account : null;
    }
}

// сервис аналитики: событие пишется в лог хоста
public static class Analytics
{
    public static void LogEvent(string category, string action)
    {
        Engine.Log("analytics " + category + " " + action);
    }
}

namespace com.playGenesis.VkUnityPlugin
{
    public class Error
    {
        public string error_msg;
    }

    public class VKRequest
    {
        public string url;
        public Action<VKRequest> CallBackFunction;
        public Error error;
        public string response;
    }

    public class VkApi
    {
        public static VkApi VkApiInstance = new VkApi();
        public event Action LoggedIn;
        public event EventHandler<Error> AccessDenied;

        public bool IsUserLoggedIn
        {
            get { return Accounts.Get("vk") != null; }
        }

        public void Login()
        {
            // Answers at once from Accounts, with no dialog; the VK plugin asks the user and
            // reports later.
            if (IsUserLoggedIn) onLoggedIn();
            else AccessDenied?.Invoke(this, new Error { error_msg = "access denied" });
        }

        public void onLoggedIn()
        {
            LoggedIn?.Invoke();
        }

        // отвечает только на users.get
        public void Call(VKRequest request)
        {
            // Calls back before returning; the plugin sends the request to the VK API and calls
            // back once it answers.
            Account a = Accounts.Get("vk");
            if (a != null && request.url.StartsWith("users.get"))
            {
                string[] name = a.name.Split(' ', 2);
                var user = new { id = a.id, first_name = name[0], last_name = name.Length > 1 ? name[1] : string.Empty, photo_200 = a.photo };
                request.response = JsonSerializer.Serialize(new { response = new[] { user } });
            }
            else
            {
                request.error = new Error { error_msg = "request refused" };
            }
            request.CallBackFunction(request);
        }
    }
}

namespace Facebook.MiniJSON
{
    public static class Json
    {
        /// <summary>
        /// Null input throws here, where MiniJSON returns null.
        /// </summary>
        public static object Deserialize(string json)
        {
            return Value(JsonDocument.Parse(json).RootElement);
        }

        static object Value(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Value(p.Value));
                case JsonValueKind.Array: return e.EnumerateArray().Select(Value).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out long l) ? l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}

// пустое пространство имен не видно из другой сборки, поэтому один пустой класс
namespace ME.MSocial
{
    class Empty
    {
    }
}

public class FB_Result
{
    public string Error;
}

public enum FB_ProfileImageSize
{
    square, large
}

public class FB_UserInfo
{
    public string Id;
    public string Name;
    string photo;

    public FB_UserInfo(Account a)
    {
        Id = a.id;
        Name = a.name;
        photo = a.photo;
    }

    /// <summary>
    /// Downloads nothing, and GetProfileUrl returns the stored photo for every size; the plugin
    /// fetches the picture and builds a size-specific address.
    /// </summary>
    public void LoadProfileImage(FB_ProfileImageSize size)
    {
    }

    public string GetProfileUrl(FB_ProfileImageSize size)
    {
        return photo;
    }
}

public class SPFacebook
{
    public static SPFacebook Instance = new SPFacebook();
    public static event Action OnInitCompleteAction;
    public static event Action<FB_Result> OnAuthCompleteAction;
    public static event Action<FB_Result> OnUserDataRequestCompleteAction;
    public bool IsInited;
    public FB_UserInfo userInfo;

    public bool IsLoggedIn
    {
        get { return Accounts.Get("fb") != null; }
    }

    public void Init()
    {
        IsInited = true;
        OnInitCompleteAction?.Invoke();
    }

    public void Login(string[] scopes)
    {
        OnAuthCompleteAction?.Invoke(new FB_Result { Error = IsLoggedIn ? null : "login refused" });
    }

    public void LoadUserData()
    {
        userInfo = IsLoggedIn ? new FB_UserInfo(Accounts.Get("fb")) : null;
        OnUserDataRequestCompleteAction?.Invoke(new FB_Result { Error = IsLoggedIn ? null : "not logged in" });
    }
}

public enum GP_ConnectionResultCode
{
    SUCCESS, FAILED
}

public class GooglePlayConnectionResult
{
    public GP_ConnectionResultCode code;
}

public class GooglePlayConnection
{
    public static GooglePlayConnection Instance = new GooglePlayConnection();
    public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;

    /// <summary>
    /// Reports synchronously from Accounts; the plugin connects to Google Play services in the
    /// background and raises the event later.
    /// </summary>
    public void Connect()
    {
        GP_ConnectionResultCode code = Accounts.Get("gplus") != null ? GP_ConnectionResultCode.SUCCESS : GP_ConnectionResultCode.FAILED;
        ActionConnectionResultReceived?.Invoke(new GooglePlayConnectionResult { code = code });
    }
}

public class GooglePlayerTemplate
{
    public string name;
    public string playerId;
    public string hiResImageUrl;
}

public class GooglePlayManager
{
    public static GooglePlayManager Instance = new GooglePlayManager();
    public GooglePlayerTemplate player
    {
        get
        {
            Account a = Accounts.Get("gplus");
            return a == null ? null : new GooglePlayerTemplate { name = a.name, playerId = a.id, hiResImageUrl = a.photo };
        }
    }
}

public class GK_Player
{
    public string Alias;
    public string Id;
    public Texture2D SmallPhoto;
}

public static class GameCenterManager
{
    static Account account;
    static GK_Player player;

    // игрок собирается (и фото грузится) один раз на вошедший аккаунт
    public static GK_Player Player
    {
        get
        {
            Account a = Accounts.Get("gamecenter");
            if (a != account)
            {
                account = a;
                WWW photo = a == null ? null : new WWW(a.photo);
                player = a == null ? null : new GK_Player { Alias = a.name, Id = a.id, SmallPhoto = photo.error == null ? photo.texture : null };
            }
            return player;
        }
    }

    /// <summary>
    /// Does nothing; in the plugin, Init starts authenticating the local player.
    /// </summary>
    public static void Init()
    {
    }
}
