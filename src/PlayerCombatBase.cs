using UnityEngine;

public abstract class PlayerCombatBase : MonoBehaviour
{
    public float maxHealth = 100;
    public float CurrentHealth { get; set; }

    protected virtual void Start()
    {
        CurrentHealth = maxHealth;
    }

    /// <summary>
    /// The enemy is the attacker's transform, or null for damage without a source.
    /// </summary>
    public abstract void TakeDamage(float damage, Transform enemy);

    protected abstract void Die();
}
