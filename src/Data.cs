/*
 * Static wrappers over PlayerPrefs for settings and progress. Most values are stored as ints under
 * keys prefixed with the version string, such as "1.12_coins", so a new version reads fresh
 * defaults. noAds uses an unprefixed key, so it carries across versions. Bools are stored as 1 or
 * 0.
 */
using UnityEngine;

public class Data : MonoBehaviour
{
    private const string version = "1.12";

    public static bool vibro
    {
        get => Get("vibro", 1) == 1;
        set => Set("vibro", value ? 1 : 0);
    }

    public static bool sound
    {
        get => Get("sound", 1) == 1;
        set => Set("sound", value ? 1 : 0);
    }

    public static bool rated
    {
        get => Get("rated", 0) == 1;
        set => Set("rated", value ? 1 : 0);
    }

    public static int coins
    {
        // A new player starts with 1500 coins.
        get => Get("coins", 1500);
        set => Set("coins", value);
    }

    public static int round
    {
        get => Get("round", 0);
        set => Set("round", value);
    }

    public static int set
    {
        get => Get("set", 0);
        set => Set("set", value);
    }

    public static int weapon
    {
        get => Get("weapon", 0);
        set => Set("weapon", value);
    }

    public static int item
    {
        get => Get("item", 0);
        set => Set("item", value);
    }

    public static int gift
    {
        get => Get("gift", 0);
        set => Set("gift", value);
    }

    public static int giftOpened
    {
        get => Get("giftOpened", 0);
        set => Set("giftOpened", value);
    }

    public static bool noAds
    {
        // Read and written directly, bypassing the version prefix of Get and Set.
        get => PlayerPrefs.GetInt("noAds", 0) == 1;
        set => PlayerPrefs.SetInt("noAds", value ? 1 : 0);
    }

    public static int Get(string key, int defaultValue)
    {
        return PlayerPrefs.GetInt($"{version}_{key}", defaultValue);
    }

    public static void Set(string key, int value)
    {
        PlayerPrefs.SetInt($"{version}_{key}", value);
    }

    public static void Clear()
    {
        // DeleteAll wipes every key, noAds and other versions' data included, not only this
        // version's.
        PlayerPrefs.DeleteAll();
    }
}
