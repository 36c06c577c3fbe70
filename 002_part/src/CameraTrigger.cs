/*
 * Serializable settings that pair a camera with a start frame, a snap flag and an animation
 * trigger.
 */
using System;
using UnityEngine;

[Serializable]
public struct CameraTrigger
{
	public Camera camera;
	public int startFrame;	
	public bool snapToCamera;
	public string characterAnimationTrigger;
}
