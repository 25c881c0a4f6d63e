/*
 * Slides the object from where it stood on the first moving frame to the target over duration
 * seconds, then resets itself and deactivates the object.
 */
using UnityEngine;

public class LifeMoveToTarget : MonoBehaviour
{
    public bool moving;
    public Transform target;
    public float duration = 0.6f;

    Vector3 from;
    float t;

    void Update()
    {
        if (!moving)
            return;

        if (t == 0f)
            from = transform.position;

        t += Time.deltaTime / duration;
        transform.position = Vector3.Lerp(from, target.position, t);

        if (t >= 1f)
        {
            moving = false;
            t = 0f;
            gameObject.SetActive(false);
        }
    }
}
