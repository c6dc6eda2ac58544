/*
 * Serializable shapes for JsonUtility: a list of descriptions, each a code with per-language text
 * items.
 */
using UnityEngine;
using System;


[Serializable]
public class DescriptionsData {
    public Description[] descriptions;
}

[Serializable]
public class Description {
    public string descriptionCode;
    public DescriptionItem[] descriptionItems;
}

[Serializable]
public class DescriptionItem {
    public string language;
    public string descriptionItem;
}
