using UnityEngine;


/// <summary>
/// Also runs in the editor, so the turning can be seen without entering play mode.
/// </summary>
[ExecuteInEditMode]
public class MySmoothLookAt : MonoBehaviour
{

    public Transform target;

    public UpdateMode updateMode;

    public float damping = 6.0f;
    public bool smooth = true;
    public bool matchTargetUp = true;

    public bool update = true;

    // Use this for initialization
    void Start()
    {
        // Freezes rigidbody rotation so physics does not fight the rotation written here.
        if (GetComponent<Rigidbody>())
            GetComponent<Rigidbody>().freezeRotation = true;

    }

    // Update is called once per frame
    void Update()
    {
        if (update && updateMode == UpdateMode.Update)
        {
            LookAt();
        }
    }

    void LateUpdate()
    {
        if (update && updateMode == UpdateMode.LateUpdate)
        {
            LookAt();
        }
    }

    /// <summary>
    /// You probably can't have this be called both in fixed update and update and have it be smooth
    /// </summary>
    void FixedUpdate()
    {
        if (update && updateMode == UpdateMode.FixedUpdate)
        {
            LookAt();
        }
    }

    public void LookAt(){
         if (target == null)
            return;

        Vector3 upDirection = Vector3.up;

        if (matchTargetUp)
        {
            // Column 1 is the target's world up, so the looker rolls with the target.
            upDirection = (Vector3)target.localToWorldMatrix.GetColumn(1);
        }

        if (smooth)
        {

            var rotation = Quaternion.LookRotation((target.transform.position - transform.position).normalized, upDirection);
            //we want to be around 6 if we are keeping up with our target!
            transform.rotation = 
                Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * damping);
        }
        else
        {
            transform.LookAt(target);
        }

    }

}
