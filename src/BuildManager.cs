using UnityEngine;

/// <summary>
/// Shows a build item's preview where the player aims; a left click builds it there and uses up the item.
/// </summary>
public class BuildManager : Singleton<BuildManager>
{
    [SerializeField] private float maximumBuildDistance = 10f;

    private BuildItem buildItem;
    private GameObject preview;
    private int buildStartFrame;

    public void StartBuilding(BuildItem item)
    {
        CancelBuilding();

        buildItem = item;
        preview = Instantiate(item.ItemPreviewPrefab);
        // The preview must not block the aiming ray or the player.
        foreach (var coll in preview.GetComponentsInChildren<Collider>())
        {
            coll.enabled = false;
        }
        preview.SetActive(false);
        // The click that used the item must not also build it.
        buildStartFrame = Time.frameCount;
    }

    public void CancelBuilding()
    {
        if (preview != null)
        {
            Destroy(preview);
        }
        preview = null;
        buildItem = null;
    }

    void Update()
    {
        if (preview == null)
        {
            return;
        }

        Ray ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width, Screen.height, 0) / 2f);
        if (!Physics.Raycast(ray, out RaycastHit hit) || hit.distance > maximumBuildDistance)
        {
            preview.SetActive(false);
            return;
        }

        preview.SetActive(true);
        preview.transform.position = hit.point;

        // Clicks are ignored while the inventory is open.
        if (Input.GetMouseButtonDown(0) && Time.frameCount != buildStartFrame
            && Singleton<InventoryUi>.Instance.InventoryOpen == false)
        {
            Instantiate(buildItem.ItemPreviewPrefab, hit.point, preview.transform.rotation);
            Singleton<Inventory>.Instance.RemoveItem(buildItem);
            CancelBuilding();
        }
    }
}
