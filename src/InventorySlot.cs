/*
 * Inventory slot that shows a stack count badge for items held more than once. Its remove button
 * takes away the whole stack from the inventory, not just one item.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventorySlot : ItemSlot
{
    //StackCountText
    [SerializeField] private Text stackCountText;
    [SerializeField] private GameObject stackCountBackground;
    private void SetStackCountActive(bool active)
    {
        stackCountText.gameObject.SetActive(active);
        stackCountBackground.SetActive(active);
    }
    public override void AddItem(Item newItem)
    {
        //show ItemCount when it is greater than 1
        base.AddItem(newItem);
        // A count of 1 hides the badge, so single items show only their icon.
        if (Item.ItemCount > 1)
        {
            SetStackCountActive(true);
            stackCountText.text = Item.ItemCount.ToString();
        }
        else
        {
            SetStackCountActive(false);
        }
        
    }
    public override void ClearSlot()
    {
        base.ClearSlot();
        SetStackCountActive(false);
        
    }
    public override void OnRemoveButtonClicked()
    {
        if (Item != null)
        {
            Singleton<Inventory>.Instance.RemoveStack(Item);
        }
    }
    
}
