/*
 * Static flags shared across the game for sign-in state, plus an MD5 helper.
 */
using System;
using System.Security.Cryptography;
using System.Text;

// Общие флаги игры и помощники
public static class mt
{
    public static bool isGplus;
    public static bool isGameCenter;
    public static bool GuestOnlyEnable;
    public static bool isFacebook;
    public static string provider;// через кого вошел игрок

    public static string CalculateMD5Hash(string input)
    {
        // Hashes the UTF-8 bytes; Convert.ToHexString writes the 16-byte digest as 32 uppercase
        // hex characters.
        return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
    }
}
