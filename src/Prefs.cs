/*
 * Keeps settings changed offline as a key-value dictionary, read from PlayerPrefs key prefs in
 * Awake and written back as JSON by Save; Fox resends and prunes it.
 */
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

// Настройки, измененные без связи с сервером: ждут отправки (хранятся в PlayerPrefs "prefs")
public class Prefs : MonoBehaviour
{
    public static Prefs Instance;
    public Dictionary<string, string> prefs;

    void Awake()
    {
        Instance = this;
        string saved = PlayerPrefs.GetString("prefs");
        // A missing key reads as an empty string, which gives an empty dictionary instead of a
        // parse.
        prefs = saved == string.Empty ? new Dictionary<string, string>() : JsonSerializer.Deserialize<Dictionary<string, string>>(saved);
    }

    public void Save()
    {
        PlayerPrefs.SetString("prefs", JsonSerializer.Serialize(prefs));
    }
}
