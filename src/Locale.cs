/*
 * Holds the current language and a table of localized strings keyed by code. MainMenu calls Init
 * and then LoadLocalDescriptionData. Callers read text through GetDescription, and ReloadLang
 * switches the language and refreshes every DescriptionLoader.
 */
using System.Collections;
using UnityEngine;

public class Locale  {
    public enum Lang {
        RU,
        EN
    }

    static Hashtable m_descriptions = new Hashtable();

    public static Lang currentLanguage { get; private set; }

    public static void Init()
    {
        string lng = PlayerPrefs.GetString("Lang", null);
        // An empty stored value means no choice has been made yet: a Russian system language picks
        // RU, anything else picks EN, and the choice is saved. A stored value other than RU or EN
        // leaves the language unchanged.
        if (lng == string.Empty)
        {
            switch(Application.systemLanguage)
            {
                case SystemLanguage.Russian:
                    SetLocale(Lang.RU);
                    PlayerPrefs.SetString("Lang", "RU");
                    break;
                default:
                    SetLocale(Lang.EN);
                    PlayerPrefs.SetString("Lang", "EN");
                    break;
            }
            PlayerPrefs.Save();
        }
        else
        {
            switch(lng)
            {
                case "RU":
                    SetLocale(Lang.RU);
                    break;
                case "EN":
                    SetLocale(Lang.EN);
                    break;
            }
        }
    }

    public static void SetLocale(Lang inputLanguage) {
        currentLanguage = inputLanguage;
    }

    public static void LoadLocalDescriptionData(DescriptionsData inputDescriptionData) {
        // Replaces the whole table. Hashtable.Add throws if two entries share a code.
        m_descriptions = new Hashtable();
        foreach(var desc in inputDescriptionData.descriptions) {
            m_descriptions.Add(desc.descriptionCode, desc);
        }
    }


    /// <summary>
    /// Falls back to the code itself when the code is missing or has no item for the current
    /// language, so an unknown key shows as raw text.
    /// </summary>
    public static string GetDescription(string descriptionCode) {
        string textValue = descriptionCode;
        if(m_descriptions.Contains(descriptionCode)) {
            Description desc = (Description)m_descriptions[descriptionCode];
            foreach(var item in desc.descriptionItems) {
                if(item.language == currentLanguage.ToString()) {
                    textValue = item.descriptionItem;
                    break;
                }
            }
            return textValue;
        }
        return descriptionCode;
    }

    public static void ReloadLang(Lang lng)
    {
        currentLanguage = lng;
        // FindObjectsOfTypeAll also returns inactive loaders, so hidden panels get the new text
        // too.
        DescriptionLoader[] loaders = Resources.FindObjectsOfTypeAll<DescriptionLoader>();
        for (int i=0; i<loaders.Length; i++)
        {
            loaders[i].Init();
        }
    }
}
