// Stand-in: the localization library whose namespace Telvelix src/ imports. Locale answers from
// the game's string table, which ships with the main code as the text asset "Localization": a
// header line "key", then a column per language, and a line per key, separated by tabs. The
// first language is the game's own; a key or text missing gives the default.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Telvelix
{
    public static class Locale
    {
        public const string TABLE_PATH = "Localization";

        public static string GetLocalizedString(string key, string defaultValue, string language)
        {
            TextAsset table = Resources.Load<TextAsset>(TABLE_PATH);
            if (table == null || key == null)
            {
                return defaultValue;
            }
            string[] lines = table.text.Split('\n');
            List<string> languages = new List<string>(lines[0].TrimEnd('\r').Split('\t'));
            int column = language != null ? languages.IndexOf(language) : 1;
            for (int i = 1; i < lines.Length; i++)
            {
                string[] cells = lines[i].TrimEnd('\r').Split('\t');
                if (cells[0] == key)
                {
                    return column > 0 && column < cells.Length && cells[column].Length > 0 ? cells[column] : defaultValue;
                }
            }
            return defaultValue;
        }
    }
}
