/*
 * Walks a character toward a car and then removes it: carReached stores the target, sets the flag
 * Update checks every frame, and schedules destroyMe five seconds later, so the character walks
 * and turns toward the car until then.
 */
using UnityEngine;using System.Collections;public class PersonAnimation : MonoBehaviour {public  Vector3 carPosition;
    private Animator animator;
    public bool isCarReached=false;
    // Use this for initialization
    void Start () {animator = GetComponent<Animator> ();
}
	
	// Update is called once per frame
	void Update () {
        personMoveTo ();
	}
    void personMoveTo()

    {
        if (isCarReached == true)

        {transform.position = Vector3.MoveTowards (transform.position, new Vector3(carPosition.x, transform.position.y, carPosition.z), Time.deltaTime);
Quaternion toRotation = Quaternion.LookRotation (carPosition - transform.position);
float speed =1;
// At 60 fps the step is about 0.017, so the rotation eases gradually toward the car.
float step = Mathf.Min(speed * Time.deltaTime, 1.0f);
transform.rotation = Quaternion.Lerp (transform.rotation, toRotation, step);
            animator.Play ("walk");
        }
    }
    public void carReached(Vector3  car)

    {
        carPosition=car;isCarReached=true;
        // Removal happens after five seconds whether or not the car has been reached.
        Invoke ("destroyMe", 5);
    }
    public void stopWalk()

    {

        
    }
    public void destroyMe()

    {
        Destroy (gameObject);
        
        
    }
    }
