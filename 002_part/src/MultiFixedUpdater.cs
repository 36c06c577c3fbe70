using UnityEngine;

public class MultiFixedUpdater : MonoBehaviour {

    IFixedUpdatable[] fixedUpdatables;
	// Use this for initialization
	void Start () {
        fixedUpdatables = GetComponentsInChildren<IFixedUpdatable>();
			}
	
	// Update is called once per frame
	void Update () {
        int i;
        for(i=0;i<fixedUpdatables.Length;i++)
        {
            fixedUpdatables[i].CustomFixedUpdate();
        }
	}
}
