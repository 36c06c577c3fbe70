/*
 * Builds the globe's flag and pin markers from a JSON layer file in Resources and tracks them for
 * later removal. Awake loads the flags layer and passes each item's type, image and coordinates to
 * CreatePointOfInterest. That method instantiates the matching template, positions it on the globe
 * and applies its texture; it returns null for unknown types and for missing images. Counters
 * record how many flags got a texture and how many were dropped for lack of one.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using SimpleJSON;

[RequireComponent(typeof(SharedProperties))]
public class PointsOfInterestSystem : MonoBehaviour
{
    public SharedProperties sharedProperties;
    static Dictionary<string, int> db;
        public GameObject pinTemplate;
        public GameObject flagTemplate;
        public GameObject flagsParent;
        public GameObject pinsParent;

        private List<GameObject> pins = new List<GameObject>();
        private List<GameObject> flags = new List<GameObject>();
        private List<GameObject> decorations = new List<GameObject>();
        public GameObject playerTarget;

        public int successfullFlagCount;
        public int noImageFlags;

        public void DeleteGameObjectsList(List<GameObject> toDelete)
        {
            // The list is emptied before anything is destroyed, so it never holds destroyed
            // objects; Destroy itself takes effect at the end of the frame.
            GameObject[] copy = toDelete.ToArray();
            toDelete.Clear();

            for (int i = 0; i < copy.Length; i++)
            {
                GameObject go = copy[i];
                Destroy(go);
            }
        }

        public void ClearPins()
        {
            DeleteGameObjectsList(pins);
        }

        public void ClearFlags()
        {
            DeleteGameObjectsList(flags);
        }

        public void ClearDecorations()
        {
            DeleteGameObjectsList(decorations);
        }

        public GameObject CreatePointOfInterest(string type, string image, float longitude, float latitude)
        {
            GameObject t = null;
            GameObject instance = null;
            GameObject imageHolder = null;
            PointOfInterestBase script = null;
            string imagePrefix = string.Empty;

            switch (type)
            {
                case "pin":
                    t = pinTemplate;
                    instance = (GameObject)Instantiate(t);
                    script = instance.GetComponent<PinScript>();
                    imagePrefix = "Images/Pins/";

                    instance.transform.parent = pinsParent != null ? pinsParent.transform : transform;
                    imageHolder = instance;
                    break;
                case "flag":
                    imagePrefix = "Images/Flags/";
                    t = flagTemplate;
                    instance = (GameObject)Instantiate(t);
                    script = instance.transform.GetComponent<GlobeFlag>();
                    instance.transform.parent = flagsParent != null ? flagsParent.transform : transform;
                    // The flag's texture goes on the fourth child of its first child, so the flag
                    // template must keep that hierarchy.
                    imageHolder = instance.transform.GetChild(0).GetChild(3).gameObject;
                    break;
            }

            // t stays null for any type other than pin or flag, which logs an error and creates
            // nothing.
            if (t == null)
            {
                Debug.LogError("Unknown point of interest type: '" + type + "'");
                return null;
            }

            script.longitude = longitude;
            script.latitude = latitude;
            script.sharedProperties = sharedProperties;

            script.CalculatePosition();
            // An empty image name keeps the template's texture and leaves both counters unchanged.
            // Otherwise the path is the type's folder plus the name, so flag with image x loads
            // Images/Flags/x. If nothing is found there, the instance is destroyed and null is
            // returned.
            if (!string.IsNullOrEmpty(image))
            {
                UnityEngine.Object res = Resources.Load(imagePrefix + image);
                if(res == null)
                {
                    if (type == "flag")
                        noImageFlags++;
                    if(Debug.isDebugBuild)
                        Debug.Log("Could not find flag texture: '" + image + ". Ignoring this country.'");
                    Destroy(instance);

                    return null;
                }
                Texture texture = res as Texture;
                imageHolder.GetComponent<Renderer>().material.mainTexture = texture;
                if (type == "flag")
                    successfullFlagCount++;
            }
             return instance;
        }

        public List<GameObject> LoadLayer(string name)
        {
            List<GameObject> list = new List<GameObject>();
            string layerPath = "Layers/" + name;

            TextAsset layerData = Resources.Load(layerPath) as TextAsset;
            if (layerData == null)
            {
                // A missing layer file throws an exception instead of returning an empty list.
                throw new Exception("Unable to resolve the layer by name: '" + layerPath + "'");
            }

            JSONNode rootNode = JSON.Parse(layerData.text);

            JSONArray itemsList = rootNode["items"] as JSONArray;
            for (int i = 0; i < itemsList.Count; i++)
            {
                JSONNode item = itemsList[i];
                string itemName = item["name"].Value;
                string type = item["type"].Value;
                string image = item["image"].Value;

                JSONNode location = item["location"];

                float longitude = location["longitude"].AsFloat;
                float latitude = location["latitude"].AsFloat;

                GameObject newPOI = CreatePointOfInterest(type, image, longitude, latitude);

                // Items whose creation failed are skipped, so the returned list can be shorter
                // than the items array; the objects that were created are renamed to the item's
                // name.
                if (newPOI != null)
                {
                    newPOI.name = itemName;
                    list.Add(newPOI);
                }
            }
            return list;
        }

        // Use this for initialization
        void Awake()
        {
            // Replaces the flags list without clearing it, and runs in Awake so the flags exist
            // before the Start methods of other scripts run.
            flags = LoadLayer("flags_layer");
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
