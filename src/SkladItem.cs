/*
 * Drives one stored-item row in the UI. Plus and Minus move currentCount one step within
 * 0..maxCount and redraw the counter as "count/max", playing the manager's click sound even when
 * the count is already at its limit. RepairPart and DisasPart send id and health to the manager's
 * UI, and ChoosePart sends them to map. The Manager is found by tag on first use and then cached
 * in gm.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SkladItem : MonoBehaviour {

    public int id,
        currentCount,
        maxCount;
    public float health;
    public Image itemIcon;
    public Text itemCounter, itemName, itemDesc, itemHealth;

    private Manager gm;
    public Map map;

    public void Plus() {
        if (!gm) gm = GameObject.FindGameObjectWithTag("Manager").GetComponent<Manager>();
        gm.ui.sound.PlayOneShot(gm.ui.click);
        if (currentCount < maxCount) {
            currentCount += 1;
            itemCounter.text = currentCount + "/" + maxCount;
        }
    }

    public void Minus() {
        if (!gm) gm = GameObject.FindGameObjectWithTag("Manager").GetComponent<Manager>();
        gm.ui.sound.PlayOneShot(gm.ui.click);
        if (currentCount > 0) {
            currentCount -= 1;
            itemCounter.text = currentCount + "/" + maxCount;
        }
    }

    public void RepairPart() {
        if (!gm) gm = GameObject.FindGameObjectWithTag("Manager").GetComponent<Manager>();
        gm.ui.OpenRepairPart(id, health);
    }

    public void DisasPart() {
        if (!gm) gm = GameObject.FindGameObjectWithTag("Manager").GetComponent<Manager>();
        gm.ui.OpenDisasPart(id, health);
    }

    public void ChoosePart() {
        // Unlike the other handlers, this needs no Manager lookup, but map must be assigned.
        map.ChoosePart(id, health);
    }
}
