using UnityEngine;
using System.Collections.Generic;

public class RandomObjectGeneratorBase
{
    private class Pixel
    {
        public Pixel() { }

        public Pixel(int u, int v, float intensity)
        {
            this.u = u;
            this.v = v;
            this.intensity = intensity;
        }

        public int u, v;
        public float intensity;
    }

    // Include from RandomObjectGenerator
    public static void GenerateObjects(int nObjects, object[] objectPrefabs, Transform parent, float earthRadius, Texture2D probabilityMap, int horizontalScanStep, int verticalScanStep, Texture2D waterMap = null, float minDistanceToObjs = -1, string minDistanceLayer = null)
    {
        // Dispose of old objects
        ClearObjects(parent, objectPrefabs);

        // Build sample list (the nicer implementation would be with a QuadTree or similar structures)
        List<RandomObjectGeneratorBase.Pixel> pixels = new List<RandomObjectGeneratorBase.Pixel>();
        float probabilityMassSum = 0f;

        for (int u = 0; u < probabilityMap.width; u += horizontalScanStep)
        {
            for (int v = 0; v < probabilityMap.height; v += verticalScanStep)
            {
                // filter color
                Color rgb = probabilityMap.GetPixel(u, v);
                // Mean of RGB, so black pixels get no spawns and white ones the highest weight.
                float probMass = (rgb.r + rgb.g + rgb.b) / 3f;

                // Near-black pixels are dropped so the list holds only candidates.
                if (probMass < .001f) continue;

                pixels.Add( new RandomObjectGeneratorBase.Pixel(u, v, probMass) );
                probabilityMassSum += probMass;
            }
        }

        //create a list of all spawn positions as Vector3
        GameObject[] avoidObjs = null;
        // -1 means no spacing check; any other value searches the scene once, not per sample.
        if (minDistanceToObjs != -1)
        {
            //Find objects to avoid.
            if (minDistanceLayer == null)
            {
                avoidObjs = GameObject.FindObjectsOfType(typeof(GameObject)) as GameObject[];
            }
            else
            {
                avoidObjs = FindGameObjectsWithLayer(minDistanceLayer);
            }
        }
        
        int rejectedCounter = 0;

        // Sampling!
        for (int i = 0; i < nObjects; i++)
        {
            // Roulette choice: cumulative weights reach randVal; e.g. weights 1,2 and randVal 1.5
            // pick the second pixel.
            float randVal = Random.value * probabilityMassSum;

            // Inefficient path, despite indexing and not searching the pixel array. Is nlogn with binary search.
            int pixelIndex = -1;
            float adder = 0f;

            for(int p = 0; p < pixels.Count; p++)
            {
                var pixel = pixels[p];
                adder += pixel.intensity;

                if(adder >= randVal)
                {
                    pixelIndex = p;
                    break;
                }
            }

            if (pixelIndex != -1)
            {
                RandomObjectGeneratorBase.Pixel sample = pixels[pixelIndex];
                Vector3 spawnPosition = UvToGlobePoint(sample.u, sample.v, probabilityMap, earthRadius);

                // reject if spawn position is on water
                if (waterMap != null)
                {
                    float waterness = Utils.GlobeSurfaceSample(waterMap, spawnPosition.normalized).r;
                    if (waterness > .05f)
                    {
                        rejectedCounter++;
                        // Water rejection retries until 10×nObjects rejections, then accepts
                        // watery spots.
                        if (rejectedCounter < (nObjects * 10))
                        {
                            i--;
                            continue;
                        }
                    }
                }

                if (minDistanceToObjs != -1 && isWithinMinDistance(spawnPosition, avoidObjs, minDistanceToObjs))
                {
                    // Spacing rejections drop the pixel and retry; once no pixel remains, the draw fails.
                    probabilityMassSum -= sample.intensity;
                    pixels.RemoveAt(pixelIndex);
                    i--;
                    continue; // Search fails on high variance. Retry and logn with EBST
                }


                // Spawn instance
                GameObject instance;
                object pfb = objectPrefabs[Random.Range(0, objectPrefabs.Length)];
                if (pfb is string)
                {
                    instance = (GameObject) GameObject.Instantiate(Resources.Load((string) pfb, typeof (GameObject)), spawnPosition, Quaternion.identity);
                }
                else
                {
                    instance = (GameObject) GameObject.Instantiate((GameObject)pfb, spawnPosition, Quaternion.identity);
                }

                //parent objects to globe
                instance.transform.SetParent(parent);

                SnapToEarthAndAddNoiseToTransform(instance, earthRadius);

                // Reset local scale
                instance.transform.localScale = new Vector3(1f, 1f, 1f);

                // Delete older (only 1 allowed per spot)
                // The sum shrinks with each removal so later draws stay in the remaining
                // weight.
                probabilityMassSum -= sample.intensity; // Have to subtract since we're removing efficiently at (Theta_1) O(1)
                pixels.RemoveAt(pixelIndex);
            }
            else
            {
                if (Debug.isDebugBuild)
                    Debug.Log("Index from probabilities should not be -1.");
            }
        }
    }


    static bool isWithinMinDistance(Vector3 position, GameObject[] avoidObjs, float minDistanceToObjs)
    {
        float distanceSqr = minDistanceToObjs * minDistanceToObjs;
        foreach (GameObject g in avoidObjs)
        {
            if ((g.transform.position - position).sqrMagnitude < distanceSqr)
                return true;
        }

        return false;

    }

    static GameObject[] FindGameObjectsWithLayer(string layerName)
    {
        int layerNumber = LayerMask.NameToLayer(layerName);
        GameObject[] objs = GameObject.FindObjectsOfType(typeof(GameObject)) as GameObject[];

        //List containing objects with layer
        List<GameObject> t = new List<GameObject>();

        for (int i = 0; i < objs.Length; i++)
        {
            if (objs[i].layer == layerNumber)
            {
                t.Add(objs[i]);
            }
        }

        if (t.Count == 0)
        {
            return new GameObject[0];
        }
        else
        {
            return t.ToArray();
        }
    }

    private static Vector3 UvToGlobePoint(int u, int v, Texture2D probabilityMap, float radius)
    {
        // u and v in uv coordinate space
        float U = (float)u / (float)probabilityMap.width;
        float V = (float)v / (float)probabilityMap.height;

        // Assume 2*pi by pi
        float phi = U * 2f * Mathf.PI - Mathf.PI;
        float theta = V * Mathf.PI - Mathf.PI / 2f;

        float positionX = radius * Mathf.Cos(theta) * Mathf.Cos(phi);
        float positionY = radius * Mathf.Sin(theta);
        float positionZ = radius * Mathf.Cos(theta) * Mathf.Sin(phi);

        return new Vector3(positionX, positionY, positionZ);
    }

    private static void SnapToEarthAndAddNoiseToTransform(GameObject obj, float radius)
    {
        // snap to earth (rotation + translation
        Transform t = obj.transform;

        // snap to earth (rotation + translation)
        if (t.position.magnitude < 1E-3f) t.position = new Vector3(0f, radius, 0f);

        float wiggle = 25f; 
        // Offsets of up to 25 units along the object's axes jitter the final spot before it is
        // projected back to the radius.
        Vector3 noise = t.right * UnityEngine.Random.value * wiggle + t.forward * UnityEngine.Random.value * wiggle;
        Vector3 up = (t.position + noise).normalized;

        Quaternion randomRotation = Quaternion.AngleAxis(UnityEngine.Random.value * 360f, obj.transform.up);

        // mesh normal to the globe
        t.rotation = Utils.LookRotationUpPriority(t.forward, up) * randomRotation;
        t.position = up * radius;
    }

    public static void ClearObjects(Transform parent, object[] objectPrefabs)
    {
        List<GameObject> toDestroy = new List<GameObject>();
        foreach (Transform child in parent)
        {
            if (ShouldDestroy(child, objectPrefabs))
            {
                toDestroy.Add(child.gameObject);
            }
        }
        foreach (GameObject go in toDestroy)
        {
            // Immediate destroy so generation in the same call does not see old children.
            GameObject.DestroyImmediate(go);
        }
    }

    private static bool ShouldDestroy(Transform child, object[] objectPrefabs)
    {
        foreach (object prefab in objectPrefabs)
        {
            string name;

            if (prefab is string)
            {
                string path = (string)prefab;

                // For resource paths, only the final segment is compared with child names.
                int lidx = path.LastIndexOf("/");
                name = path;

                if (lidx != -1)
                {
                    name = path.Substring(lidx + 1, path.Length - lidx - 1);
                }
            }
            else
            {
                name = ((GameObject)prefab).name;
            }

            // this is a little too clever. Destroy all clones. But should also work with renames.
            if (child.gameObject.name.Contains(name))
            {
                return true;
            }
        }
        return false;
    }
}
