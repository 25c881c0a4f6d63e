/*
 * Prints this object's name and world position to the Unity console.
 */
using UnityEngine;

public class DebugAnimationEvent : MonoBehaviour
{
    public void PrintPosition()
    {
        print(gameObject.name + " position: "+transform.position);
    }
}
