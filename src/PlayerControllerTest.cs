/*
 * Test player that only lowers CurrentHealth when damaged and logs a line when it dies.
 */
using UnityEngine;

public class PlayerControllerTest : PlayerCombatBase
{
    public override void TakeDamage(float damage, Transform enemy = null)
    {
        CurrentHealth -= damage;
    }

    protected override void Die()
    {
        Debug.Log("Player dead bro");
    }
}
