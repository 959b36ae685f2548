/*
 * Pushes the attached Rigidbody once, with the serialized force and force mode, when the object
 * starts.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class AddForceAtStart : MonoBehaviour
{
    [SerializeField]
    Vector3 force;

    [SerializeField]
    ForceMode forceMode;

    private void Start()
    {
        GetComponent<Rigidbody>().AddForce(force, forceMode);
    }
}
