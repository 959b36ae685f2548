/*
 * Fills in an item's name and description text and tints the description.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemInfo : MonoBehaviour
{
    public Text itemName;
    public Text itemDescription;

    public void SetUp(string name, string description, Color descriptionColor)
    {
        itemName.text = name;
        itemDescription.text = description;
        itemDescription.color = descriptionColor;
    }
}
