/*
 * Singleton component that sends the sign-in provider from mt.provider as an analytics event in
 * the login category.
 */
using UnityEngine;

// Аналитика игры
public class GAnalytics : MonoBehaviour
{
    public static GAnalytics Instance;

    void Awake()
    {
        Instance = this;
    }

    //через кого вошел игрок
    public void SetLoginProvider()
    {
        Analytics.LogEvent("login", mt.provider);
    }
}
