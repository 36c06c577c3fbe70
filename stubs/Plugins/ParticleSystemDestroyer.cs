// Stand-in for the Unity Standard Assets ParticleSystemDestroyer: waits a random time between
// minDuration and maxDuration, or until Stop is called, then destroys its game object. Particles
// are not simulated, so there is no fade-out wait before the destroy.
using System.Collections;
using UnityEngine;

namespace UnityStandardAssets.Utility
{
    public class ParticleSystemDestroyer : MonoBehaviour
    {
        public float minDuration = 5f;
        public float maxDuration = 10f;

        private bool earlyStop;

        void Start()
        {
            StartCoroutine(WaitThenDestroy());
        }

        private IEnumerator WaitThenDestroy()
        {
            // The durations are read here, so values set between Instantiate and Start count.
            float stopTime = Time.time + Random.Range(minDuration, maxDuration);
            while (!earlyStop && Time.time < stopTime)
            {
                yield return null;
            }
            Destroy(gameObject);
        }

        /// <summary>
        /// Ends the wait early; the object is destroyed when the coroutine next runs.
        /// </summary>
        public void Stop()
        {
            earlyStop = true;
        }
    }
}
