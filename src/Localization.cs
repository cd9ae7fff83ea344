/*
 * Loads translations from a comma-separated text asset and serves them through the T string
 * extension. The first Translate call finds the scene's Localization and builds the table once.
 * Keys are trimmed and lower-cased, so lookups ignore case and surrounding spaces.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class L10n
{
    public static string T (this string key)
    {
        return Localization.Translate(key);
    }
}

public class Localization : MonoBehaviour
{
    private static Localization instance;
    public TextAsset file;
    public int original = 2;
    public int simplifiedCN = 3;
    public int traditionalCN = 4;
    public bool test;
    public int testLang = 3;

    private Dictionary<string, string> words;

    private void Initialize ()
    {
        words = new Dictionary<string, string>();
        var lines = file.text.Split ('\n');
        // Outside test mode the value column is the key column itself, so text keeps its source
        // wording.
        int language = test ? testLang : original;
        string coin = test ? "¥" : "$";

        // A Chinese system language overrides the column and the coin sign, even in test mode.
        switch (Application.systemLanguage)
        {
            case SystemLanguage.Chinese:
            case SystemLanguage.ChineseSimplified:
                language = simplifiedCN;
                coin = "¥";
                break;
            case SystemLanguage.ChineseTraditional:
                language = traditionalCN;
                coin = "¥";
                break;
        }
        // Row 0 is a header; rows too short for the chosen column are skipped, and a repeated key
        // keeps its last row.
        for (int i = 1; i < lines.Length; i++)
        {
            var columns = lines[i].Split (',');
            if (columns.Length <= language) continue;

            words[Key(columns[original])] = columns[language].Trim ('\"');
        }
        words["$"] = coin;
    }

    private void Awake ()
    {
        // Each HUD text, inactive ones included, is its own key unless tagged IgnoreTranslate.
        foreach (var text in Game.active.hud.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true))
        {
            if (text.CompareTag("IgnoreTranslate")) continue;

            text.text = text.text.T();
        }
    }

    private static string Key (string key)
    {
        return key.Trim ().ToLowerInvariant ();
    }

    public static string Translate (string key)
    {
        if (instance == null)
        {
            instance = FindObjectOfType<Localization>();
            instance.Initialize();
        }

        // A missing key logs a warning and comes back unchanged.
        if (!instance.words.TryGetValue (Key (key), out string trans))
        {
            Debug.LogWarning ("No translation: " + key);
            return key;
        }

        return trans;
    }
}
