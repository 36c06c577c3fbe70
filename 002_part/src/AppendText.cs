/*
 * Writes baseString and a value into the Text component on the same object through formatString.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[RequireComponent(typeof(Text))]
public class AppendText : MonoBehaviour 
{
	public string baseString;
	/// <summary>
	/// {0} receives baseString and {1} the value, so baseString "Speed" and 2.5 give "Speed: 2.5".
	/// </summary>
	public string formatString = "{0}: {1}";
	
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
	
	public void UpdateText(float value)
	{
		GetComponent<Text>().text = string.Format(formatString,baseString,value);
	}
	
	public void UpdateText(bool value)
	{
		GetComponent<Text>().text = string.Format(formatString,baseString,value);
	}
	
	public void UpdateText(int value)
	{
		GetComponent<Text>().text = string.Format(formatString,baseString,value);
	}
	
	public void UpdateText(UnityEngine.Object value)
	{
		GetComponent<Text>().text = string.Format(formatString,baseString,value);
	}
}
