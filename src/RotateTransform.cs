/*
 * Rotates the object each frame by axis times speed times Time.deltaTime.
 */
using UnityEngine;

public class RotateTransform : MonoBehaviour
{ 
    public Vector3 axis;
    public float speed;
    
    void Update()
    {
        if (speed != 0)
            transform.Rotate(axis * (speed * Time.deltaTime));    
    }

}
