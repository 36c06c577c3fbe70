/*
 * Rocks the object about its local X and Y axes around its starting rotation, each angle swinging
 * between -amplitude/2 and +amplitude/2 degrees with a random phase; it moves only when something
 * calls CustomFixedUpdate.
 */
using UnityEngine;

public class RockingAnimation : MonoBehaviour, IFixedUpdatable {
    float xOffset;
    float zOffset;

    public float speed = 1;
    public float amplitude = 3;
    Vector3 initialEuler;
    Vector3 randomEuler;
    public void Start()
    {
        xOffset = Random.value;
        zOffset = Random.value;
        initialEuler = this.transform.localEulerAngles;
    }

    public void CustomFixedUpdate()
    {
        randomEuler.x = Mathf.PingPong(speed*Time.time + xOffset, amplitude) - amplitude/2f;
        randomEuler.y = Mathf.PingPong(speed*Time.time + zOffset, amplitude) - amplitude/2f;

        this.transform.localEulerAngles = initialEuler + randomEuler;
    }

}
