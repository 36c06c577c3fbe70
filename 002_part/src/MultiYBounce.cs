/*
 * Bobs a set of transforms up and down in unison. Start records each one's base Y, in world or
 * local space per global, and Update sets Y to that base plus a sine offset, leaving X and Z
 * unchanged.
 */
using UnityEngine;

public class MultiYBounce : MonoBehaviour
{

    public Transform[] transforms;
    public float speed = 1;
    public float amount = 1;
    public bool global = false;

    private float[] startingYs;

    // Use this for initialization
    void Start()
    {
        startingYs = new float[transforms.Length];
        for (int i = 0; i < transforms.Length; i++)
        {
            Transform t = transforms[i];
            startingYs[i] = global ? t.position.y : t.localPosition.y;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // For example, amount 1 keeps each Y between base - 1 and base + 1, repeating every
        // 2π/speed seconds.
        float sine = Mathf.Sin(Time.time * speed) * amount;
        for (int i = 0; i < transforms.Length; i++)
        {
            Transform t = transforms[i];

            if (global)
            {
                t.position = new Vector3(t.position.x, sine + startingYs[i], t.position.z);
            }
            else
            {
                t.localPosition = new Vector3(t.localPosition.x, sine + startingYs[i], t.localPosition.z);
            }


        }
    }
}
