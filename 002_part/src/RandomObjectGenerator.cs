/*
 * Inspector front end that checks its settings and then uses RandomObjectGeneratorBase to scatter
 * nObjects prefab copies over the globe. The copies become children of this transform, placed with
 * weights taken from the brightness of probabilityMap.
 */
using UnityEngine;

public class RandomObjectGenerator : MonoBehaviour
{
	public Texture2D probabilityMap;
    public SharedProperties sharedProperties;
	public GameObject[] objectPrefabs;
    public int horizontalScanStep = 1;
    public int verticalScanStep = 1;
	public int nObjects = 100;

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

    public void GenerateObjects()
	{
        // Parameter validation
        if (probabilityMap == null)
        {
            Debug.LogError("No probability texture map defined!");
            return;
        }

        if (objectPrefabs.Length == 0)
        {
            Debug.LogError("No object prefabs defined!");
            return;
        }

        if(sharedProperties == null)
        {
            Debug.LogWarning("No shared properties defined.");
        }

        // No water map or spacing arguments are passed, so the base generator skips both
        // rejections; earlier children that match the prefabs are cleared first.
        RandomObjectGeneratorBase.GenerateObjects(nObjects, objectPrefabs, transform, sharedProperties.EarthSize, probabilityMap, horizontalScanStep, verticalScanStep);
	}

    public void ClearObjects()
    {
        RandomObjectGeneratorBase.ClearObjects(transform, objectPrefabs);
    }

	/// <summary>
	/// True when the child's name contains any prefab name, so Tree(Clone) matches prefab Tree.
	/// </summary>
	private bool ShouldDestroy (Transform child)
	{
		foreach (GameObject prefab in objectPrefabs) {
			// this is a little too clever. Destroy all clones. But should also work with renames.
			if (child.gameObject.name.Contains (prefab.name)) {
				return true;
			}
		}
		return false;
	}
}
