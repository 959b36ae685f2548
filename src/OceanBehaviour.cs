/*
 * Trigger zone that damages everything in it once on entry and then once per second. The player
 * also sees a warning while inside. Enemies are tracked in a list, and leaving the trigger removes
 * them so their damage loop ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OceanBehaviour : MonoBehaviour
{
    [SerializeField] private float damagePerSecond = 20;
    [SerializeField] private GameObject warningText;

    private List<EnemyCombatBase> enemies = new List<EnemyCombatBase>();
    private PlayerCombatBase player;
    private IEnumerator damageEnumerator;
    private void OnTriggerEnter(Collider other)
    {
        // Colliders may sit on a child object, so only the direct parent is checked for the tag
        // and components.
        var go = other.transform.parent == null ? other.transform : other.transform.parent;

        if (go.tag == "Player")
        {
            warningText?.SetActive(true);

            player = go.GetComponent<PlayerCombatBase>();
            if (player != null)
            {
                // The enumerator is kept so that OnTriggerExit can stop this exact coroutine.
                damageEnumerator = TakeDamageToPlayer();
                StartCoroutine(damageEnumerator);
            }

        }
        else
        {
            var enemy = go.GetComponent<EnemyCombatBase>();
            
            if (enemy != null)
            {
                enemies.Add(enemy);
                StartCoroutine(TakeDamageToEnemy(enemy));
            }
        }
    }


    private void OnTriggerExit(Collider other)
    {
        var go = other.transform.parent == null ? other.transform : other.transform.parent;

        if (go.tag == "Player")
        {
            
            warningText?.SetActive(false);

            StopCoroutine(damageEnumerator);
        }
        var enemy = go.GetComponent<EnemyCombatBase>();
        if (enemy != null && enemies.Contains(enemy))
        {
            enemies.Remove(enemy);
        }
    }
    
    private IEnumerator TakeDamageToPlayer()
    {
        while(player != null)
        {
            player.TakeDamage(damagePerSecond, null);
            yield return new WaitForSeconds(1);
        }
    }

    private IEnumerator TakeDamageToEnemy(EnemyCombatBase enemy)
    {
        // Damage goes on only while the enemy is still in the list. The null check also ends the
        // loop once the enemy object has been destroyed, because Unity's equality check treats
        // destroyed objects as null.
        while (enemies.Contains(enemy))
        {
            if (enemy == null) break;
            enemy.TakeDamage(damagePerSecond);
            yield return new WaitForSeconds(1);
        }
    }

}
