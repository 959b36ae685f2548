using UnityEngine;

/// <summary>
/// An enemy walks toward the player and, within reach, hits him every few seconds. It is destroyed
/// when its health reaches 0.
/// </summary>
public class EnemyCombatBase : MonoBehaviour
{
    [SerializeField] private float health = 100;
    [SerializeField] private float damage = 10;
    [SerializeField] private float walkSpeed = 3;
    [SerializeField] private float attackReach = 2;
    [SerializeField] private float attackInterval = 2;

    private PlayerCombatBase player;
    private Rigidbody body;
    private float nextAttackTime;

    private void Awake()
    {
        body = GetComponent<Rigidbody>();
    }

    private void Update()
    {
        // The player is inactive while the terrain loads, so he is looked up until found.
        if (player == null)
            player = FindObjectOfType<PlayerCombatBase>();
        if (player == null)
            return;

        // Knockback fades out, as friction with the ground would do.
        if (body != null)
            body.velocity *= Mathf.Max(0, 1 - 5 * Time.deltaTime);

        Vector3 toPlayer = player.transform.position - transform.position;
        if (toPlayer.magnitude > attackReach)
        {
            transform.position += toPlayer.normalized * walkSpeed * Time.deltaTime;
        }
        else if (Time.time >= nextAttackTime)
        {
            nextAttackTime = Time.time + attackInterval;
            player.TakeDamage(damage, transform);
        }
    }

    public void TakeDamage(float damage)
    {
        health -= damage;
        if (health <= 0)
            Destroy(gameObject);
    }

    public void KnockBack(Vector3 force)
    {
        if (body != null)
            body.AddForce(force, ForceMode.VelocityChange);
        else
            transform.position += force;
    }
}
