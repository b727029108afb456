/*
 * Looks up interface text by key: each entry holds the Russian text at index 0 and English at
 * index 1, and get chooses Russian only when default_language is Russian, English for every other
 * language.
 */
using System.Collections.Generic;
using UnityEngine;

// Локализация: тексты на русском и английском, остальные языки берут английский
public static class loc
{
    /// <summary>
    /// Starts as English and is public, so callers can switch it; get reads it on every call, so a
    /// switch takes effect on the next lookup.
    /// </summary>
    public static SystemLanguage default_language = SystemLanguage.English;

    static Dictionary<string, string[]> texts = new Dictionary<string, string[]>
    {
        { "connecttoserver", new[] { "Соединение с сервером...", "Connecting to the server..." } },
        { "connected", new[] { "Соединение установлено", "Connected" } },
        { "connectedfail", new[] { "Нет соединения с сервером", "No connection to the server" } },
        { "manualLogin", new[] { "Вход по логину и паролю", "Signing in with login and password" } },
        { "loginwithGuest", new[] { "Вход гостем", "Signing in as a guest" } },
        { "regwithGuest", new[] { "Регистрация гостя", "Registering a guest" } },
        { "loadprofile", new[] { "Загрузка профиля", "Loading the profile" } },
        { "usernotExt", new[] { "Пользователь не найден", "User not found" } },
        { "failloginGuest", new[] { "Гостевой вход недоступен", "Guest sign-in is not available" } },
        { "badloginpass", new[] { "Неверный логин или пароль", "Wrong login or password" } },
        { "failloadprofile", new[] { "Не удалось загрузить профиль", "Could not load the profile" } },
        { "failinFB", new[] { "Не удалось войти через Facebook", "Facebook sign-in failed" } },
        { "failinVK", new[] { "Не удалось войти через ВКонтакте", "VK sign-in failed" } },
        { "loginwithGoogle", new[] { "Вход через Google Play", "Signing in with Google Play" } },
    };

    public static string get(string key)
    {
        // E.g. get("connected") gives Connected unless default_language is Russian; a key missing
        // from texts throws KeyNotFoundException.
        return texts[key][default_language == SystemLanguage.Russian ? 0 : 1];
    }
}
