/*
 * Rotates this object about its z axis by −0.4 degrees each physics step.
 */
using UnityEngine;

public class WaitingRotater : MonoBehaviour
{
    float rotateSpeed = -0.4f;

    void Start()
    {

    }

    private void FixedUpdate()
    {
        transform.Rotate(Vector3.forward * rotateSpeed);
    }
}
