using UnityEngine;

/// <summary>
/// Opens and closes the inventory panel with the Tab key. While it is open the cursor is free and
/// clicks on the world are ignored.
/// </summary>
public class InventoryUi : Singleton<InventoryUi>
{
    [SerializeField] private GameObject inventoryPanel;
    [SerializeField] private KeyCode inventoryKey = KeyCode.Tab;

    public bool InventoryOpen { get; private set; }

    void Update()
    {
        if (Input.GetKeyDown(inventoryKey))
        {
            if (InventoryOpen)
            {
                CloseInventory();
            }
            else
            {
                OpenInventory();
            }
        }
    }

    public void OpenInventory()
    {
        InventoryOpen = true;
        inventoryPanel.SetActive(true);
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    public void CloseInventory()
    {
        InventoryOpen = false;
        inventoryPanel.SetActive(false);
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }
}
