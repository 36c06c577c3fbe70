/*
 * Holds country border records read from a JSON document whose root has a "borders" array, and
 * indexes them both by name and by flag name. The static helpers convert latitude and longitude in
 * degrees to a point on a Y-up sphere and back. ToJSON writes the records out by hand with en-US
 * number formatting. It writes only name, flagName, flagCentroid, normalizedRadius and
 * minLLtoFlag, and it first recomputes the centroid from flagXYZ and, when a radius is set,
 * minLLtoFlag.
 */
using System;
using System.IO;
using System.Globalization;
using System.Collections.Generic;

using UnityEngine;
using SimpleJSON;

public class BordersData
{
	public class Country
	{
		public string name;
		public string flagName;
		
		public Vector2 flagLL;
		public Vector3 flagXYZ;
		public Vector2 minLLtoFlag;
		public float normalizedRadius;
		
		/// <summary>
		/// The ranges start inverted (min = MaxValue, max = MinValue) to mark empty bounds, and are
		/// replaced when the JSON has a "bound" entry.
		/// </summary>
		public Vector2 boundsLatRange = new Vector2(float.MaxValue, float.MinValue);
		public Vector2 boundsLongRange = new Vector2(float.MaxValue, float.MinValue);
		/// <summary>
		/// -1 marks "no radius"; ToJSON reshapes minLLtoFlag only when this has been set.
		/// </summary>
		public float radius = -1;

		public TextMesh label;
		public GameObject borders;
		public GameObject centroid;
		public GameObject sphereBounds;
		
		public List<Polygon> polygons = new List<Polygon>();
	}
	
	public class Polygon
	{
		public Vector2[] boundLL;
		public List<List<Vector2>> loopsLL = new List<List<Vector2>>();
	}
	
	public SortedList<string, Country> countriesByName = new SortedList<string, Country>();
	public SortedList<string, Country> countriesByFlagName = new SortedList<string, Country>();


	/// <summary>
	/// en-US formatting keeps "." as the decimal separator whatever the machine's locale, so the
	/// written numbers stay valid JSON.
	/// </summary>
	static private System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo("en-US");
	
	/// <summary>
	/// Y is up, latitude is the angle above the XZ plane, and longitude turns from +X toward +Z;
	/// for example, latitude 0, longitude 90, radius 10 gives (0, 0, 10), and latitude 90 gives (0,
	/// 10, 0).
	/// </summary>
	public static Vector3 LLtoXYZ(float latitude, float longitude, float radius) {
		float theta = longitude * Mathf.Deg2Rad;
		float phi = latitude * Mathf.Deg2Rad;
		
		var xyz = new Vector3(
		    Mathf.Cos(phi) * Mathf.Cos(theta),
		    Mathf.Sin(phi),
		    Mathf.Cos(phi) * Mathf.Sin(theta)
		);
		return xyz * radius;
	}

	/// <summary>
	/// Inverse of LLtoXYZ: it returns (latitude, longitude) in degrees, with longitude from Atan2
	/// in (-180, 180]; for example, (0, 0, 10) gives (0, 90). The input's length does not matter.
	/// </summary>
	public static Vector2 XYZtoLL(Vector3 xyz) {
		
		Vector3 normalizedXYZ = xyz.normalized;
		 
		float phi = Mathf.Asin(normalizedXYZ.y);
		float theta = Mathf.Atan2(normalizedXYZ.z, normalizedXYZ.x);
		 
		return new Vector2(phi * Mathf.Rad2Deg, theta * Mathf.Rad2Deg);
	}

	
	/// <summary>
	/// Rebuilds both indexes from scratch. A duplicate country name throws out of the loop, while a
	/// duplicate flag name is caught and, in debug builds, logged, leaving the first country with
	/// that flag name in the index.
	/// </summary>
	public void FromJSON(JSONNode root) 
	{
		countriesByName.Clear();
		countriesByFlagName.Clear();

		JSONArray borders = root["borders"].AsArray;
		for (int i = 0; i < borders.Count; i++) 
		{
			Country country = new Country();
			JSONNode current = borders[i];
			country.name = current["name"].Value;
			country.flagName = current["flagName"].Value;
			
			JSONNode flagCentroid = current["flagCentroid"];
			country.flagLL = new Vector2(flagCentroid[0].AsFloat, flagCentroid[1].AsFloat);
			country.normalizedRadius = current["normalizedRadius"].AsFloat;
			
			if (current["radius"] != null) {
				country.radius = current["radius"].AsFloat;
			}

			JSONNode minLLtoFlag = current["minLLtoFlag"];
			country.minLLtoFlag = new Vector2(minLLtoFlag[0].AsFloat, minLLtoFlag[1].AsFloat);
			
			if (current["bound"] != null) {
				// "bound" holds two pairs: latitude [min, max] first, then longitude [min, max].
				JSONNode latRange = current["bound"].AsArray[0];
				country.boundsLatRange = new Vector2(latRange[0].AsFloat, latRange[1].AsFloat);
				
				JSONNode longRange = current["bound"].AsArray[1];
				country.boundsLongRange = new Vector2(longRange[0].AsFloat, longRange[1].AsFloat);
			}
			
			countriesByName.Add(country.name, country);
			try {
				if (country.flagName != null && country.flagName.Length > 0) {
					countriesByFlagName.Add(country.flagName, country);
				}
			} catch (Exception) {
				if (Debug.isDebugBuild) {
					Debug.Log(country.flagName);
				}
			}
		}
	}
	
	/// <summary>
	/// Writes one object per country in name order, with a comma after every object except the
	/// last, so the output stays valid JSON.
	/// </summary>
	public void ToJSON(string path, float radius)
	{
		using(StreamWriter file = new StreamWriter(path))
		{
			file.WriteLine("{");
			file.WriteLine("\t\"borders\":");
			file.WriteLine("\t[");
			
			for (int i = 0; i < countriesByName.Values.Count; i++) {
				Country c = countriesByName.Values[i];

				string prefix = "\t\t";
				file.WriteLine(prefix + "{");
				file.WriteLine(prefix + "\t\"name\": \"" + c.name + "\",");
				file.WriteLine(prefix + "\t\"flagName\": \"" + c.flagName + "\",");
				file.WriteLine(prefix + "\t\"flagCentroid\": ");
				// Overwrites flagLL on the record itself, so the centroid written out always comes
				// from flagXYZ.
				c.flagLL = XYZtoLL(c.flagXYZ.normalized);
				SaveVertex(file, prefix + "\t\t", c.flagLL, false);
				file.WriteLine(prefix + "\t\"normalizedRadius\": " + c.normalizedRadius.ToString("f8", cultureInfo) + ",");
				file.WriteLine(prefix + "\t\"minLLtoFlag\": ");
				// With a radius set, minLLtoFlag is replaced by the point c.radius away from the
				// flag, in the direction of the old minLLtoFlag placed on a sphere of the given
				// radius, converted back to latitude and longitude.
				if (c.radius != -1) 
				{
					Vector3 ll = LLtoXYZ(c.minLLtoFlag.x, c.minLLtoFlag.y, radius);
					Vector3 dir_tmp = ll - c.flagXYZ;
					Vector3 dir = dir_tmp.normalized;
					Vector3 furthestPoint = c.flagXYZ + dir * c.radius;
					c.minLLtoFlag = XYZtoLL(furthestPoint);
				}
				SaveVertex(file, prefix + "\t\t", c.minLLtoFlag, false);
			
				if (i < countriesByName.Values.Count - 1) {
					file.WriteLine(prefix + "},");
				} else {
					file.WriteLine(prefix + "}");
				}
			}
			
			file.WriteLine("\t]");
			file.WriteLine("}");
		}
	}
	
	/// <summary>
	/// Writes a two-number array; last controls the trailing comma, and both callers pass false
	/// because more fields follow the vector.
	/// </summary>
	private void SaveVertex(StreamWriter file, string prefix, Vector2 v, bool last)
	{
		file.WriteLine(prefix + "[");
		file.WriteLine(prefix + "\t" + v.x.ToString("f8", cultureInfo) + ",");
		file.WriteLine(prefix + "\t" + v.y.ToString("f8", cultureInfo));
		if (!last) {
			file.WriteLine(prefix + "],");
		}else{
			file.WriteLine(prefix + "]");
		}
	}
}
