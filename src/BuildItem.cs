/*
 * Item asset that, when used, hands itself to the build manager to start building and then closes
 * the inventory screen.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName="Item/Build Item", fileName="Build Item")]

public class BuildItem : Item
{
    //prefab is shown when trying to build
    public GameObject ItemPreviewPrefab;

    public override void Use()
    {
        Singleton<BuildManager>.Instance.StartBuilding(this);
        Singleton<InventoryUi>.Instance.CloseInventory();
    }
}
