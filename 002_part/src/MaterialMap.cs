/*
 * Serializable pairing of a name string with a texture.
 */
using System;
using UnityEngine;

[Serializable]
public struct MaterialMap
{
	public string name;
	public Texture2D texture;
}
