using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A UI slot that shows one item's icon. The slot's button calls UseItem.
/// </summary>
public class ItemSlot : MonoBehaviour
{
    [SerializeField] private Image icon;

    public Item Item { get; private set; }

    public virtual void AddItem(Item newItem)
    {
        Item = newItem;
        icon.sprite = newItem.icon;
        icon.enabled = true;
    }

    public virtual void ClearSlot()
    {
        Item = null;
        icon.sprite = null;
        icon.enabled = false;
    }

    public virtual void OnRemoveButtonClicked()
    {
    }

    /// <summary>
    /// A click on an empty slot does nothing.
    /// </summary>
    public void UseItem()
    {
        if (Item != null)
        {
            Item.Use();
        }
    }
}
