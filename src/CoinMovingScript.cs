/*
 * Moves this object each frame in a straight line toward Target or, when Reversed, toward
 * StartObject, and loops by snapping back to the path's start on arrival. OnEnable records the
 * path length and start point that Update uses. The object switches itself off after maxTimeActive
 * seconds, or after its first arrival when cantReset is set.
 */
using UnityEngine;

public partial class CoinMovingScript : MonoBehaviour {
    public Transform StartObject;
    public Transform Target;
    public float maxTimeActive;
    public float speed;
    public SFX sfx;
    public bool Reversed;
    public bool cantReset;

    float startDist;
    float timeActive;
    Vector3 startPos;

    private void OnEnable()
    {
        // The arrival threshold below is 10% of this distance, so two objects 10 units apart count
        // as arrived within 1 unit.
        startDist = Vector3.Distance(StartObject.position, Target.position);
        timeActive = Time.time;

        if(!Reversed)
        {
            startPos = StartObject.position;

        }
        else
        {
            startPos = Target.position;

        }
    }
    private void OnDisable()
    {
        if (!Reversed)
        {
            startPos = StartObject.position;
        }
        else
        {
            startPos = Target.position;
        }

    }
    void Update () {

		if(Time.time - timeActive >= maxTimeActive)
        {
            gameObject.SetActive(false);
        }
		if(!Reversed)
        {
            // speed is passed to MoveTowards unscaled, so it is a distance per frame, not per
            // second.
            transform.position = Vector3.MoveTowards(transform.position, Target.position, speed);
            if(Vector3.Distance(transform.position, Target.position) < (startDist * 0.1f))
            {
                sfx.PlaySound(2);
                transform.position = startPos;
                

                if(cantReset)
                {
                    gameObject.SetActive(false);
                }
            }


        }
		else
        {
            transform.position = Vector3.MoveTowards(transform.position, StartObject.position, speed);
            if (Vector3.Distance(transform.position, StartObject.position) < (startDist * 0.1f))
            {
                transform.position = startPos;
                sfx.PlaySound(2);

                if (cantReset)
                {
                    gameObject.SetActive(false);
                }
            }
        }
	}
}
