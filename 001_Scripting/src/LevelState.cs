/*
 * Serializable record of a target position and orientation plus a binoculars flag.
 */
using System;
using UnityEngine;


[Serializable]
public class LevelState
{
	public Vector3 targetPosition = Vector3.zero;
	public Quaternion targetOrientation = Quaternion.identity;
	public bool onBinoculars = false;
}
