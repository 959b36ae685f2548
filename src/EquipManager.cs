/*
 * Tracks which equipable item sits in each hand slot and drives the matching scene objects under
 * the left or right hand. EquipItem cancels building and unequips the slot's current item. It then
 * activates the child object whose item type matches. When that object refuses to unequip, the old
 * item is kept. Each frame, U unequips every slot, and a left or right click is passed to the
 * right-hand item as a use while the inventory is closed. The slot array is sized in Start, so
 * equip calls made before Start find no array.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Equip and unequip hand objects
/// after first click on equip slot, 
/// left click and right click should 
/// do something
/// </summary>
public class EquipManager : Singleton<EquipManager>
{
    public GameObject LeftHandGameObject;
    public GameObject RightHandGameObject;

    /// <summary>
    /// Holds one entry per EquipSlot value, indexed by the slot's integer value; null means the
    /// slot is empty.
    /// </summary>
    private EquipableItem[] currentEquipment;

    private int EquipSlotsCount;

    private MouseButton mouseButton;

    void Start()
    {
        // Counts the enum's names so every slot value has an index, which relies on the values
        // running from zero without gaps.
        EquipSlotsCount = Enum.GetNames(typeof(EquipSlot)).Length;

        currentEquipment = new EquipableItem[EquipSlotsCount];
    }

    void Update()
    {

        if (Input.GetKeyDown(KeyCode.U))
        {
            UnequipAll();
        }

        //   Left and right clicks
        bool mouseButtonDown = false;
        // When both buttons go down in the same frame, the right button is checked last and wins,
        // so only one use is sent.
        if (Input.GetMouseButtonDown(0))
        {
            mouseButtonDown = true;
            mouseButton = MouseButton.LeftMouse;
        }

        if (Input.GetMouseButtonDown(1))
        {
            mouseButtonDown = true;
            mouseButton = MouseButton.RightMouse;
        }

        // Clicks are ignored while the inventory is open, and only the right-hand slot ever
        // receives a use from here.
        if (Singleton<InventoryUi>.Instance.InventoryOpen == false)
        {
            if (mouseButtonDown)
            {
                MouseClickAction(EquipSlot.RightHand);
            }
        }
    }

    private IEquipable GetEquipedObjectInScene(EquipSlot slot)
    {
        int index = (int)slot;
        EquipableItem currentItem = currentEquipment[index];
        if (currentItem == null)
        {
            return null;
        }

        // Only searches the scene when the slot holds an item; the result may still be null if no
        // child matches.
        return FindGameObjectInGameScene(currentItem, slot);
    }

    /// <summary>
    /// Mouse click action playes animation and 
    /// places objects/ performs actions 
    /// </summary>
    /// <param name="slot"></param>
    public void MouseClickAction(EquipSlot slot)
    {
        var itemBehaviour = GetEquipedObjectInScene(slot);
        // Passes on the button stored by Update, so calls from elsewhere reuse the last clicked
        // button.
        itemBehaviour?.OnItemUse(mouseButton);
    }

    private IEquipable FindGameObjectInGameScene(EquipableItem itemToBeEquiped, EquipSlot slot)
    {
        // Slot value 0 picks the left hand and any other value picks the right hand.
        var slotObj = (int)slot == 0 ? LeftHandGameObject : RightHandGameObject;
        
        // Includes inactive children, because unequipped objects are deactivated; the first child
        // whose item type matches wins.
        foreach (IEquipable item in slotObj.GetComponentsInChildren<IEquipable>(true))
        {
            if (itemToBeEquiped.ItemType == item.ItemType)
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// item does not get equiped if other item is being
    /// shown animations
    /// </summary>
    /// <param name="itemToBeEquiped"></param>
    /// <param name="slot"></param>
    public void EquipItem(EquipableItem itemToBeEquiped, EquipSlot slot)
    {
        var index = (int)slot;

        // Building is cancelled even when the request below turns out to change nothing.
        Singleton<BuildManager>.Instance.CancelBuilding();

        // Equipping the item already in the slot does nothing, so its object is not restarted.
        if (currentEquipment[index] == itemToBeEquiped)
        {
            return;
        }

        // If the current object refuses to leave, for example during an attack, the new item is
        // not equipped and the old one stays.
        if (UnequipSlot(slot) == false)
        {
            return;
        }

        currentEquipment[index] = itemToBeEquiped;

        var currentlyEquipedObjectInScene = FindGameObjectInGameScene(itemToBeEquiped, slot);

        // The slot records the item even when no matching scene object exists.
        currentlyEquipedObjectInScene?.EquipItem();
    }

    public bool UnequipSlot(EquipSlot slot)
    {
        var index = (int)slot;

        // An empty slot counts as a successful unequip.
        bool canUnequip = true;
        if (currentEquipment[index] != null)
        {
            var currentlyEquiped = currentEquipment[index];
            var currentlyEquipedObjectInScene = FindGameObjectInGameScene(currentlyEquiped, slot);

            // The stored item needs a matching child object here; its answer decides whether the
            // slot is cleared.
            canUnequip = currentlyEquipedObjectInScene.UnEquipItem();
            if (canUnequip)
            {
                currentEquipment[index] = null;
            }
        }

        return canUnequip;
    }

    public void UnequipAll()
    {
        // Results are ignored, so a slot whose item refuses stays equipped while the others are
        // cleared.
        foreach (EquipSlot slot in Enum.GetValues(typeof(EquipSlot)))
        {
            UnequipSlot(slot);
        }

    }
}
