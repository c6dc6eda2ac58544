/*
 * Holds the Text fields of one order entry and, through CompleteOrder, asks the UI to open the
 * robot list for the stored orderID.
 */
using UnityEngine;
using UnityEngine.UI;

public class OrdersItem : MonoBehaviour
{
    public int orderID;
    public Text orderName;
    public Text robotSpeed;
    public Text robotDamage;
    public Text robotFirerate;
    public Text robotDistance;
    public Text robotResistance;
    public Text robotWeight;
    public Text robotHealth;
    public Text robotOverall;
    public Text awards;

    public UI ui;

    public void CompleteOrder()
    {
        ui.OpenOrdersRobots(orderID);
    }
}
