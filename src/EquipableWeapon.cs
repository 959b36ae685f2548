/*
 * A weapon that attacks only on left click. At the swing's peak it sphere-casts from the screen
 * centre. If it hits an enemy within reach, it raises the hit event, knocks the enemy back along
 * the weapon's forward direction and deals fixed damage; anything else counts as a miss.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;

public class EquipableWeapon : Equipable
{
    [SerializeField]
    private int weaponDamage = 20;
    [SerializeField]
    private float knockBackForce = 5f;
    [SerializeField]
    private float rayRadius = 0.1f;

    public UnityEvent onAttackHit;
    public UnityEvent onAttackMiss;

    protected override void Start()
    {
        base.Start();

        var coll = GetComponent<BoxCollider>();
        // Requires a BoxCollider on this object, which becomes a trigger so the weapon does not
        // collide physically.
        coll.isTrigger = true;
    }

    public override void OnItemUse(MouseButton pressedButton)
    {
        if (attackAnimation != null || equipAnimation != null)
        {
            return;
        }

        // Right clicks are ignored, and pressedMouseButton is left unchanged.
        if (pressedButton == MouseButton.LeftMouse)
        {
            PlayAttackAnimation();
        }
    }

    private EnemyCombatBase CastAttackRay()
    {
        // Attack ray from the center of the screen
        Ray ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width, Screen.height, 0) / 2f);

        if (!Physics.SphereCast(ray.origin, rayRadius, ray.direction, out RaycastHit hit))
        {
            return null;
        }

        if (hit.distance > maximumReachDistance)
        {
            return null;
        }

        // Only a component on the hit transform itself counts, not one on its parents.
        return hit.transform.GetComponent<EnemyCombatBase>();
    }

    public override void ItemUseBehaviour()
    {
        var target = CastAttackRay();
        if (target != null)
        {
            onAttackHit.Invoke();
            // The push is the forward direction times knockBackForce, so a unit forward vector
            // with the default of 5 gives a push of length 5.
            target.KnockBack(transform.forward * knockBackForce);
            target.TakeDamage(weaponDamage);
        }
        else
        {
            onAttackMiss.Invoke();
        }
    }
}
