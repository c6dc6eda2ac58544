/*
 * Fills a UI Text with the localized string for descriptionCode, optionally uppercased. Init runs
 * at Start and runs again whenever Locale.ReloadLang switches the language.
 */
using UnityEngine;
using UnityEngine.UI;

public class DescriptionLoader : MonoBehaviour {
    public Text currentText;
    public string descriptionCode;
    public bool upper;

    private string m_description;

    public string description
    {
        get
        {
            return m_description;
        }
        protected set
        {
            m_description = value;
        }
    }

    public void Awake() {
        if (!currentText) {
            currentText = GetComponent<Text>();
        }
    }

    public void Start() {
        Init();
    }

    public virtual void Init() {
  
        // This check repeats Awake's lookup because ReloadLang can call Init on inactive objects
        // whose Awake has not run yet.
        if (currentText == null)
        {
            currentText = gameObject.GetComponent<Text>();
        }

        description = Locale.GetDescription(descriptionCode);

        currentText.text = (upper) ? description.ToUpper() : description;        
    }
}
