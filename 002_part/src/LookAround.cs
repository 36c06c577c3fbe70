using UnityEngine;

[RequireComponent(typeof(Animator))]
public class LookAround : MonoBehaviour {

	Animator animator;

	// Use this for initialization
	void Start () {

		animator = GetComponent<Animator>();
		animator.SetBool("LookingAround",true);
	}

	// Update is called once per frame
	void Update () {

	}
}
