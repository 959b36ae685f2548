/*
 * Base behaviour for a hand-held item. Equipping runs a coroutine that rotates the right hand 90
 * degrees on its local x axis, shows the meshes at the peak and rotates back. Using it runs an
 * attack swing and calls the subclass's ItemUseBehaviour at the swing's peak. The equipAnimation
 * and attackAnimation fields hold the running coroutines and return to null when they finish, so
 * they act as busy flags. A use is ignored while either one runs, and unequip is refused while an
 * attack runs. Every rotation goes to the right-hand object taken from EquipManager, whatever slot
 * the item is in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;

public abstract class Equipable : MonoBehaviour, IEquipable
{
    /// <summary>
    /// Raised when the equip swing reaches its peak and the meshes become visible.
    /// </summary>
    public UnityEvent onEquip;

    [SerializeField]
    private EquipableItemType itemType = EquipableItemType.WoodenAxe;
    [SerializeField]
    private float attackAnimationSpeed = 2f;
    [SerializeField]
    private float equipAnimationSpeed = 4f;

    [SerializeField]
    private protected int maximumReachDistance = 10;

    protected MouseButton pressedMouseButton;

    /// <summary>
    /// Set to zero in Start and not changed here, so the hand's rest rotation is the identity.
    /// </summary>
    private Vector3 originalHandAngle;

    /// <summary>
    /// Non-null while the matching coroutine runs; each coroutine clears its own field at its end.
    /// </summary>
    protected IEnumerator equipAnimation;
    protected IEnumerator attackAnimation;

    public abstract void ItemUseBehaviour();

    protected virtual void Start()
    {
        originalHandAngle = new Vector3(0f, 0f, 0f);
    }

    public EquipableItemType ItemType { get => itemType; set => itemType = value; }

    public virtual void EquipItem()
    {
        // The object is activated before StartCoroutine, because Unity cannot start coroutines on
        // inactive objects.
        gameObject.SetActive(true);

        // Meshes stay hidden during the first half of the swing, so the item only appears at the
        // peak.
        EnableMesh(false);
        equipAnimation = OnEquipAnimation(Singleton<EquipManager>.Instance.RightHandGameObject.transform, 90f);
        StartCoroutine(equipAnimation);
    }

    private void OnEquipBehaviour()
    {
        EnableMesh(true);

        onEquip.Invoke();
    }

    public virtual bool UnEquipItem()
    {
        // Unequipping during an attack is refused; an equip swing in progress does not block it.
        if (attackAnimation != null)
        {
            return false;
        }

        EnableMesh(false);

        gameObject.SetActive(false);

        // Hack to reset hand x angle for canceled attack
        Singleton<EquipManager>.Instance.RightHandGameObject.transform.localRotation = Quaternion.Euler(originalHandAngle);

        return true;
    }

    /// <summary>
    /// Is used for equipment objects which have animations
    /// and those animation are not playing 
    /// </summary>
    private void EnableMesh(bool enable)
    {
        // Without the includeInactive flag, renderers on inactive children are not found or
        // changed.
        var meshes = gameObject.GetComponentsInChildren<MeshRenderer>();
        foreach (var item in meshes)
        {
            item.enabled = enable;
        }
    }

    public virtual void OnItemUse(MouseButton pressedButton)
    {
        // A click during either animation is dropped, not queued.
        if (attackAnimation != null || equipAnimation != null)
        {
            return;
        }

        // Stored for subclasses that act differently per button.
        pressedMouseButton = pressedButton;
        PlayAttackAnimation();
    }

    private IEnumerator OnEquipAnimation(Transform hand, float handAngle)
    {
        // The target is relative to the current angle, so from 0 it is 90. Each frame adds
        // equipAnimationSpeed times 100 degrees per second, which is 400 with the default of 4,
        // clamped so the angle lands exactly on the target.
        float handTargetX = hand.localEulerAngles.x + handAngle;

        while (Mathf.Abs(hand.localEulerAngles.x - handTargetX) > 0.1f)
        {
            float handX = hand.localEulerAngles.x + equipAnimationSpeed * Time.deltaTime * 100f;
            handX = handX > handTargetX ? handTargetX : handX;

            hand.localRotation = Quaternion.Euler(handX, originalHandAngle.y, originalHandAngle.z);

            yield return null;
        }

        OnEquipBehaviour();

        // The return phase rotates back to the rest x angle with the same clamp from the other
        // side.
        handTargetX = originalHandAngle.x;
        while (Mathf.Abs(hand.localEulerAngles.x - handTargetX) > 0.1f)
        {
            float handX = hand.localEulerAngles.x - equipAnimationSpeed * Time.deltaTime * 100f;
            handX = handX < handTargetX ? handTargetX : handX;

            hand.localRotation = Quaternion.Euler(handX, originalHandAngle.y, originalHandAngle.z);

            yield return null;
        }
        equipAnimation = null;
    }

    private IEnumerator RotateObject(Transform hand, float handAngle, Transform equipedItem, float itemAngle)
    {
        var originalItemAngle = equipedItem.localEulerAngles;

        // With handAngle 50 from a rest angle of 0, the hand goes to 50 while the item's own x
        // rises by at most 30. Both move at attackAnimationSpeed times 100 degrees per second,
        // which is 200 by default, so the item reaches its limit first and holds there.
        float handTargetX = hand.localEulerAngles.x + handAngle;
        float itemTargetX = originalItemAngle.x + itemAngle;
        // The loop ends once the clamped hand angle reaches its target.
        while (hand.localEulerAngles.x < handTargetX)
        {
            float handX = hand.localEulerAngles.x + attackAnimationSpeed * Time.deltaTime * 100f;
            handX = handX < handTargetX ? handX : handTargetX;

            hand.localRotation = Quaternion.Euler(handX, originalHandAngle.y, originalHandAngle.z);

            float itemX = equipedItem.localEulerAngles.x + attackAnimationSpeed * Time.deltaTime * 100f;
            itemX = itemX < itemTargetX ? itemX : itemTargetX;

            equipedItem.localRotation = Quaternion.Euler(itemX, originalItemAngle.y, originalItemAngle.z);

            yield return null;
        }
    }

    private IEnumerator RotateObjectBack(Transform hand, Transform equipedItem, Vector3 itemsOriginalAngle)
    {
        // Reverses both rotations, bringing the hand back to originalHandAngle and the item back
        // to the angles recorded before the swing.
        while (hand.localEulerAngles.x > originalHandAngle.x)
        {
            float handX = hand.localEulerAngles.x - attackAnimationSpeed * Time.deltaTime * 100f;
            handX = handX > originalHandAngle.x ? handX : originalHandAngle.x;

            hand.localRotation = Quaternion.Euler(handX, originalHandAngle.y, originalHandAngle.z);

            float itemX = equipedItem.localEulerAngles.x - attackAnimationSpeed * Time.deltaTime * 100f;
            itemX = itemX > itemsOriginalAngle.x ? itemX : itemsOriginalAngle.x;

            equipedItem.localRotation = Quaternion.Euler(itemX, itemsOriginalAngle.y, itemsOriginalAngle.z);

            yield return null;
        }
    }

    protected void PlayAttackAnimation()
    {
        // While the player is locked, no coroutine starts and attackAnimation stays null, so the
        // click has no effect.
        if (Singleton<GameManager>.Instance.LockPlayer == false)
        {
            attackAnimation = AttackAnimation();
            StartCoroutine(attackAnimation);
        }

    }

    /// <summary>
    /// This obviosly assumes the Equipable object is on the hand GameObject,
    /// If Animation would get more complicated this should be rewriten
    /// </summary>
    private IEnumerator AttackAnimation()
    {
        // Rotates the right-hand object and this item's own transform, so the item is expected to
        // sit under that hand.
        Transform hand = Singleton<EquipManager>.Instance.RightHandGameObject.transform;
        var equipedItem = transform;
        var itemOriginalAngle = equipedItem.localEulerAngles;

        // The nested yield waits for the whole forward swing before the use effect runs.
        yield return RotateObject(hand, 50f, equipedItem, 30f);

        ItemUseBehaviour();

        yield return RotateObjectBack(hand, equipedItem, itemOriginalAngle);

        // Cleared only after the return swing, so unequipping stays blocked until then.
        attackAnimation = null;
    }

    public bool IsEqualTo(EquipableItem item)
    {
        // Compares item types only, so any two items of the same type count as equal.
        if (itemType == item.ItemType)
        {
            return true;
        }

        return false;
    }
}
