/*
 * Shows yeti facial expressions by choosing a tile of a face texture atlas through the _TileRow
 * and _TileCol material floats. The pose can be set in the inspector, which Update notices by
 * comparing it with the previous frame, or by events. The timed event holds a pose for some
 * seconds and then goes back to the prior or the Normal pose.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FacePoseHandler : MonoBehaviour {

	public Material faceMaterial;

	public SkinnedMeshRenderer yetiMesh;
	
	public YetiFacePose pose;
	private YetiFacePose lastFramePose;

	/// <summary>
	/// Each pose maps to {row, column} in the atlas; Worried is row 1, column 1. A pose missing
	/// here makes SetPose throw.
	/// </summary>
	Dictionary<YetiFacePose, int []> poseLookup = new Dictionary<YetiFacePose, int []>(){
		{YetiFacePose.Normal, new int[]{0, 0}}, 
		{YetiFacePose.Open_Eyes, new int[]{0, 1}},
		{YetiFacePose.Squint_Eyes, new int[]{0, 2}},
		{YetiFacePose.Blink, new int[]{1, 0}},
		{YetiFacePose.Worried, new int[]{1, 1}},
		{YetiFacePose.Closed, new int[]{1, 2}}
	};

	// Use this for initialization
	void Start () {
	}

	void Update() {

		if(faceMaterial == null && yetiMesh != null) {
			// Takes the mesh's material when none is assigned; Renderer.material gives this
			// renderer its own instance, so other meshes are unaffected.
			faceMaterial = yetiMesh.material;
		}
		
		if(pose != lastFramePose) {
			SetPose(pose);
		}
		
		lastFramePose = pose;
	}

	void OnEnable() {
		CustomEvents.YetiFacePoseChange += CustomEvents_YetiFacePoseChange;
		CustomEvents.YetiFacePoseChangeTimed += CustomEvents_YetiFacePoseChangeTimed;
	}

	void OnDisable() {
		CustomEvents.YetiFacePoseChange -= CustomEvents_YetiFacePoseChange;
		CustomEvents.YetiFacePoseChangeTimed -= CustomEvents_YetiFacePoseChangeTimed;
	}

	IEnumerator PoseHoldCoroutine(YetiFacePose pose, float timeToHold, bool returnToPreviousPose) {

		// The return pose is captured before SetPose changes this.pose. If timed changes overlap,
		// each one restores the pose it captured when its wait ends.
		YetiFacePose returnPose = returnToPreviousPose ? this.pose : YetiFacePose.Normal;

		SetPose(pose);

		yield return new WaitForSeconds(timeToHold);

		SetPose(returnPose);
		this.pose = returnPose;
		// Syncing lastFramePose stops Update from applying the same pose again on the next frame.
		lastFramePose = returnPose;
	}

	void CustomEvents_YetiFacePoseChangeTimed (YetiFacePose pose, float timeToHold, bool returnToPrevious)
	{
		StartCoroutine(PoseHoldCoroutine (pose, timeToHold, returnToPrevious));
	}

	/// <summary>
	/// Sets the current pose.
	/// </summary>
	/// <param name="pose">Pose.</param>
	void SetPose(YetiFacePose pose) {
		this.pose = pose;

		int[] coordinates = poseLookup[pose];
		
		faceMaterial.SetFloat("_TileRow", coordinates[0]);
		faceMaterial.SetFloat("_TileCol", coordinates[1]);
	
	}

	void CustomEvents_YetiFacePoseChange (YetiFacePose pose)
	{
		SetPose(pose);
	}

}
