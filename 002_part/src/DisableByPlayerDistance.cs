/*
 * Each frame, turns every listed transform's GameObject on or off depending on whether it lies
 * within the distance of the player. If no player transform is assigned, Start takes the character
 * transform from the global context.
 */
using UnityEngine;

public class DisableByPlayerDistance : MonoBehaviour
{
    public Transform playerTransform;
    public Transform[] transforms;
    public float distance = 300f;

    // Use this for initialization
    void Start()
    {

        if (playerTransform == null)
        {
            playerTransform = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform;
        }
    }

    void Update()
    {
        for (var i = 0; i < transforms.Length; i++)
        {
            var transform = transforms[i];
            var go = transform.gameObject;

            float distToPlayer = Vector3.Distance(playerTransform.position, transform.position);
            // The comparison is strict, so an object exactly at the distance is disabled.
            var enable = distToPlayer < distance;


            if (enable != go.activeSelf)
            {
                go.SetActive(enable);
            }

        }
    }
}
