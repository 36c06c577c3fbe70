/*
 * Pops a signpost up when playerTarget comes near and swings its signs open. Start expects the
 * post as child 0 and five signs as children 1 to 5, and loads each sign's texture from Resources.
 * Update sets Up with hysteresis, which drives every child Animator's "up" bool. Once the post is
 * up, after rotateTimeOffset seconds the signs ease over rotateAnimationLength seconds to fixed
 * fan angles or to face their signTargets.
 */
using UnityEngine;

public class SignpostBehavior : MonoBehaviour {
 public static readonly string textureFolder = "Images/Signs/";

    Animator[] animators = new Animator[6];
    GameObject[] signs = new GameObject[5];
    GameObject post;
    public Transform playerTarget;

    bool up;

    /// <summary>
    /// Five angles 72 degrees apart spread the signs around the post when it is fully open.
    /// </summary>
    public float[] targetAngles = new float[] { 0f, 72f, 144f, 216f, 288f };
    public Transform[] signTargets = new Transform[5];
    public string[] signTextures = new string[] { "Balloon-Rides", "Izu-Peninsula", "Mammoth-x-ing", "Mortal-Danger", "Mt.-Fuji" };

    float upTriggerTime = 0f;
    public float rotateTimeOffset = 1f;
    public float rotateAnimationLength = 1f;
    public float popUpDistance = 700f;
    public float popDownDistance = 800;
    public int signCount = 5;

    public bool Up
    {
        get { return up; }
        set
        {
            // Only a real change resends the bool, and raising the post restarts the swing timer.
            if (up != value)
            {
                up = value;
                for (int i = 0; i < signCount + 1; i++)
                {
                    if (animators[i] != null)
                    {
                        animators[i].SetBool("up", value);
                    }
                }
                if (up)
                {
                    upTriggerTime = Time.time;
                }
            }
        }
    }
    // Use this for initialization
    void Start()
    {
        animators = GetComponentsInChildren<Animator>();
        // find all child objects
        post = transform.GetChild(0).gameObject;
        signs[0] = transform.GetChild(1).gameObject;
        signs[1] = transform.GetChild(2).gameObject;
        signs[2] = transform.GetChild(3).gameObject;
        signs[3] = transform.GetChild(4).gameObject;
        signs[4] = transform.GetChild(5).gameObject;

        SetupTextures();

    }

    void SetupTexture(GameObject obj, string image)
    {
        if (!string.IsNullOrEmpty(image))
        {
            // The texture is loaded from the Resources path Images/Signs/ plus the name and goes
            // onto the material of the renderer on the sign's first grandchild.
            var tex = Resources.Load(textureFolder + image);
            if (tex == null)
            {
                Debug.LogError("failed to load texture from resource at path: '" + textureFolder + image + "'");
            }
            else
            {
                obj.transform.GetChild(0).GetChild(0).GetComponent<Renderer>().material.mainTexture = tex as Texture;
            }
        }
    }

    void SetupTextures()
    {
        for (int i = 0; i < signTextures.Length; i++)
        {
            if (!string.IsNullOrEmpty(signTextures[i]))
            {
                SetupTexture(signs[i], signTextures[i]);
            }
        }
    }

    void SignCount(int count)
    {
        for (int i = 0; i < 5; i++)
        {
            // Signs with an index below count stay active, so with count 5 all five are shown;
            // this runs every frame.
            signs[i].SetActive(i <= count - 1);
        }
    }
    void UpdateTargets(float animPercent)
    {
        for (int i = 0; i < signTargets.Length; i++)
        {
            Transform t = signTargets[i];
            if (t == null) continue;
            Vector3 dirToTarget = t.position - transform.position;
            dirToTarget.y = 0;
            dirToTarget = dirToTarget.normalized;
            // Gives a horizontal forward at right angles to the target: with the target along +Z,
            // the cross product gives -X and the negation makes the forward +X.
            Vector3 newForward = -Vector3.Cross(dirToTarget, Vector3.up).normalized;
            Quaternion toQuat = Quaternion.LookRotation(newForward, Vector3.up);

            Vector3 currentForward = transform.localToWorldMatrix.GetColumn(0);
            currentForward.y = 0;// project onto ground plane
            currentForward.Normalize();

            // This sets the world rotation after UpdateAngles set the local one, so for any sign
            // with a target the target rotation wins; it eases from the identity rotation toward
            // toQuat.
            signs[i].transform.rotation = Quaternion.Slerp(Quaternion.identity, toQuat, Easing.EaseInOut(animPercent, EasingType.sine));
        }
    }

    void UpdateAngles(float animPercent)
    {
        for (int i = 0; i < targetAngles.Length; i++)
        {
            float targetAngle = Easing.EaseInOut(animPercent, EasingType.sine) * targetAngles[i];
            // Near-zero angles snap to the identity rotation.
            if (targetAngle > 0.00001f)
            {
                signs[i].transform.localRotation = Quaternion.AngleAxis(-targetAngle, Vector3.up);
            }
            else signs[i].transform.localRotation = Quaternion.identity;
        }
    }

    void Update()
    {
        float distance = Vector3.Distance(transform.position, playerTarget.position);
        // if sign is up and distance greater than popdown THEN popdown (tween down)
        // if sign is down and distance less than popup THEN popup (tween up)

        if (up && distance > popDownDistance)
            Up = false;
        if (!up && distance < popUpDistance)
            Up = true;

        if (Up)
        {
            // timeline: animationPercent*animTimeLength
            // if we are Up, animation percent goes from 0.0 -> 1.0 in X seconds

            float animationTime = Time.time - upTriggerTime;
            // Example with offset 1 and length 1: 0.5 s after popping up the clamp gives 0; at 1.5
            // s animPercent is 0.5; from 2 s on it stays at 1.
            float timeOffset = animationTime - rotateTimeOffset;
            float timeClamped = Mathf.Clamp(timeOffset, 0, rotateAnimationLength);
            float animPercent = timeClamped / rotateAnimationLength;

            if (animPercent < 1.1f)
            {
                UpdateAngles(animPercent);
                UpdateTargets(animPercent);
            }
        }
        SignCount(signCount);
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, popDownDistance);
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, popUpDistance);
    }
}
