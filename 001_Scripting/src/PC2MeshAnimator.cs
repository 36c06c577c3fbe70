using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class AnimationDef
{
        /// <summary>
        /// Start and end are inclusive frame indices into the pc2 samples; the default 0 to 1 plays
        /// two frames.
        /// </summary>
        public int start;
        public int end = 1;
        /// <summary>
        /// Multiplies the time advance, so 2 plays twice as fast.
        /// </summary>
        public float speed = 1;
        public bool loop;
}

/// <summary>
/// Mesh animator that animates a mesh using a serializable series
/// of vertex positions stored in a pc2 file.
/// </summary>
public class PC2MeshAnimator
{
        public delegate void AnimationCompleteDelegate(AnimationDef complete, AnimationDef next, bool hideWhenComplete);
	
        public event AnimationCompleteDelegate AnimationComplete;

	float fps = 24;
	
	PC2Data data;

	AnimationDef currentAnimation;

	AnimationDef nextAnimation;

	/// <summary>
	/// Default per axis match tolerance used by Load when building a vert map.
	/// </summary>
	static float mapTol = 0.0001f;

	/// <summary>
	/// Both caches are static, so parsed data and vert maps are shared across all animators for the
	/// life of the process.
	/// </summary>
	static Dictionary<string, PC2Data> pc2Cache = new Dictionary<string, PC2Data>();
	
	static Dictionary<string, List<int>[]> vertMapCache = new Dictionary<string, List<int>[]>();

	/// <summary>
	/// Gets PC2 data from the resource folder 
	/// </summary>
	public static PC2Data GetPC2Data(string pc2Name)
	{
		PC2Data pc2Data;
		if (pc2Cache.TryGetValue(pc2Name, out pc2Data))
		{
			return pc2Data;
		}

		string path = "PC2/" + pc2Name;
		var asset = Resources.Load(path) as TextAsset;
		if (asset == null)
		{
			Debug.LogError("Failed to load PC2 resource by path: '" + path + "'");
			return null;
		}

		pc2Data = PC2Format.Read(asset.bytes);
		pc2Data.name = pc2Name;
		
		pc2Cache[pc2Name] = pc2Data;
		return pc2Data;
	}
	
	/// <summary>
	/// Gets vert map from the resource folder, or builds one and caches
	/// it in memory
	/// </summary>
	public static List<int>[] GetVertMap(Mesh mesh, PC2Data data, float tolerance)
	{
		// Key pairs mesh and pc2 names, so the same pc2 on two meshes gets separate maps.
		string assetName = mesh.name + "__" + data.name; 
		
		List<int>[] list;
		if (vertMapCache.TryGetValue(assetName, out list))
		{
			return list;
		}

		string path = "PC2/" + assetName;
		var asset = Resources.Load(path) as TextAsset;
		if (asset != null)
		{
			// A map loaded from resources is not put into vertMapCache, so it is parsed again on
			// every call.
			return VertMapFormat.Read(asset.bytes);
		}
		
		Debug.LogWarning("Missing vert map at path: '" + path + "', re-building");
		
		list = BuildVertMap(mesh, data, tolerance);
		
		vertMapCache[assetName] = list;
		return list;
	}
	
	/// <summary>
	/// Per axis comparison, so points must agree within tolerance on x, y and z, not by Euclidean
	/// distance.
	/// </summary>
	static bool VertsMatch (Vector3 a, Vector3 b, float tolerance)
	{
		return
			(Mathf.Abs(a.x - b.x) < tolerance) &&
			(Mathf.Abs(a.y - b.y) < tolerance) && 
			(Mathf.Abs(a.z - b.z) < tolerance);
	}
	
	/// <summary>
	/// Adds unity vertex ui to cache point ci when they match within tolerance and records ci as
	/// the last match. Creates the list for ci on first use even when there is no match.
	/// </summary>
	static bool CheckIndex (List<int>[] vertMap, ref int lastVertMatched, Vector3[] cachedVerts, Vector3[] unityVerts, int ci, int ui, float tolerance)
	{
		if (vertMap[ci] == null)
		{
			vertMap[ci] = new List<int>();
		}
		
		if (Mathf.Abs(cachedVerts[ci].x - unityVerts[ui].x) < tolerance &&
		    Mathf.Abs(cachedVerts[ci].y - unityVerts[ui].y) < tolerance &&
		    Mathf.Abs(cachedVerts[ci].z - unityVerts[ui].z) < tolerance)
		{
			vertMap[ci].Add(ui);
			lastVertMatched = ci;
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Builds the vert map, its a list and the list stores which vert in the unity mesh 
	/// each vert in the cached data maps to. This is used to paste new vert positions
	/// from the cache to the mesh each frame
	/// </summary>
	public static List<int>[] BuildVertMap(Mesh mesh, PC2Data data, float tolerance)
	{
		// need to find which verts in the unity file are which in my cached file
		// to do this, I will assume after initial import, the group has
		// the same vert order.
		
		// use this array to keep track of which cache vert index maps to the verts in the unity mesh
		// so later the mesh animation looks just a bit faster
		List<int>[] vertMap = new List<int>[data.numPoints];
		
		// Simple match test
		Vector3[] cachedVerts = data.samples[0];
		
		// Cache points and mesh vertices are mostly in the same order, so the next and then the
		// same cache index are tried before a full scan. Split vertices in the mesh then map to
		// one cache point.
		var lastVertMatched = 0;
		for (int ui = 0; ui < mesh.vertexCount; ui++)
		{
			bool match = false;
			
			// try near by first
			if (lastVertMatched + 1 < vertMap.Length - 1)
			{
				match = CheckIndex(vertMap, ref lastVertMatched, cachedVerts, mesh.vertices, lastVertMatched + 1, ui, tolerance);
			}
			
			if (!match)
			{
				match = CheckIndex(vertMap, ref lastVertMatched, cachedVerts, mesh.vertices, lastVertMatched, ui, tolerance);
			}
			
			// if not do iterational match against rest of verts
			if (!match)
			{
				for (int ci = 0; ci < data.numPoints; ci++)
				{	
					match = CheckIndex(vertMap, ref lastVertMatched, cachedVerts, mesh.vertices, ci, ui, tolerance);
					if (match)
					{
						break;
					}
				}
			}
			
			if (!match)
			{
				Debug.LogError("Failed to match cached vertex on match first frame for unity mesh vertex: " + ui + " with tollerance: " + tolerance);
				// One unmatched mesh vertex fails the whole map, and Load then drops the data.
				return null;
			}
		}
		
		return vertMap;
	}

	public bool HideWhenAnimationCompletes
	{
		get { return _hideWhenAnimationCompletes; }
		set { _hideWhenAnimationCompletes = value; }
	}

	float currentTime;
	
	/// <summary>
	/// Resets to the specified animation, if an animation is provided as nextAnimation
	/// it will become queued when the animation specified in animation is complete.
	/// </summary>
	public void ResetToAnimation(AnimationDef animation, AnimationDef nextAnimation = null)
	{
		currentTime = 0;
		currentAnimation = animation;
		this.nextAnimation = nextAnimation;
		_hideWhenAnimationCompletes = false;
	}

	/// <summary>
	/// Queues the animation, or if an animation isnt playing, plays immediately
	/// </summary>
	public void QueueAnimation(AnimationDef nextAnimation)
	{
		if (currentAnimation == null)
		{
			currentAnimation = nextAnimation;
		}
		else
		{
			this.nextAnimation = nextAnimation;
		}
	}
	
	/// <summary>
	/// Load the specified pc2Name and mesh.
	/// </summary>
	/// <param name='pc2Name'>
	/// Base name of the pc2 file sans path and extension. Path and extension are added automatically.
	/// The serialized pc2 asset file is assumed to be stored in the Resources folder under also in the
	/// PC2 folder. This is so a reference can be serialized and then deserialized when deserializing
	/// things like anims, etc.
	/// </param>
	/// <param name='mesh'>
	/// Mesh that will get animated this function assumes the actual vertex count of the mesh is the
	/// same as the number of vertex points in the file.
	/// </param> 
	public bool Load(string pc2Name, Mesh mesh)
	{
		// Uses the static default tolerance.
		return Load(pc2Name, mesh, mapTol);
	}
		
	/// <summary>
	/// Load the specified pc2Name and mesh with the specified tolerance.
	/// </summary>
	/// <param name='pc2Name'>
	/// Base name of the pc2 file sans path and extension. Path and extension are added automatically.
	/// The serialized pc2 asset file is assumed to be stored in the Resources folder under also in the
	/// PC2 folder. This is so a reference can be serialized and then deserialized when deserializing
	/// things like anims, etc.
	/// </param>
	/// <param name='mesh'>
	/// Mesh that will get animated this function assumes the actual vertex count of the mesh is the
	/// same as the number of vertex points in the file.
	/// </param>
	/// <param name='tolerance'>
	/// This tolerance should be a small multiplier of the triangle size in your models, this helps
	/// coordinate verts as you alter physical scale by clamping.
	/// </param>
	public bool Load(string pc2Name, Mesh mesh, float tolerance)
	{
		data = GetPC2Data(pc2Name);
		if (data != null)
		{
			vertMap = GetVertMap(mesh, data, tolerance);
			if (vertMap == null)
			{
				// Without a map the data cannot be applied, so the animator is left unloaded and
				// Update does nothing.
				data = null;
			}
		}
		
		return data != null;
	}	
		
	int currentFrame;
	int currentFrameOffset;
	int lastFrame;
	bool _hideWhenAnimationCompletes;

	private List<int>[] vertMap;

	private void FireAnimationComplete(AnimationDef complete, AnimationDef next, bool hideWhenCompletes)
	{
		var handler = AnimationComplete;
		if (handler != null) handler(complete, next, hideWhenCompletes);
	}
	
	/// <summary>
	/// Updates the mesh animator.
	/// </summary>
	public void Update(Mesh mesh, Renderer renderer, bool visible)
	{
		if (data == null)
		{
			return;
		}

		int startAnim = 0;
		// With no current animation the whole file loops at normal speed.
		int endAnim = data.numSamples - 1;
		int animFrames = endAnim - startAnim + 1;
		float animSpeed = 1.0f;
		bool loop = true;
		if (currentAnimation != null)
		{
			startAnim = currentAnimation.start;
			endAnim = currentAnimation.end;
			loop = currentAnimation.loop;
			animSpeed = currentAnimation.speed;
			animFrames = endAnim - startAnim + 1;
		}

		currentTime += Time.deltaTime * animSpeed;

		// Frames since start at fps; 0.1 seconds at 24 fps gives t 2.4 and frame offset 2.
		float t = currentTime / (1.0f / fps);
		currentFrameOffset = (int)t;
		// Completion fires once when the end is passed; a looping clip wraps its time so it fires
		// again on each pass.
		if (currentFrameOffset + startAnim > endAnim)
		{
			if ((int)((currentTime - Time.deltaTime * animSpeed) / (1.0f / fps)) + startAnim <= endAnim)
			{
				FireAnimationComplete(currentAnimation, nextAnimation, _hideWhenAnimationCompletes);
			}

			if (nextAnimation != null)
			{
				currentAnimation = nextAnimation;
				nextAnimation = null;
				currentTime = 0;
				currentFrameOffset = 0;
				startAnim = currentAnimation.start;
				endAnim = currentAnimation.end;
				loop = currentAnimation.loop;
				animSpeed = currentAnimation.speed;
				animFrames = endAnim - startAnim + 1;
				currentFrame = startAnim + currentFrameOffset;
			}
			else if (_hideWhenAnimationCompletes)
			{
				renderer.enabled = false;
			}

			if (loop)
			{
				currentTime %= animFrames / fps;
			}
		}
			

		if (loop)
		{
			// Wraps elapsed frames into the clip, e.g. offset 7 in a 5 frame clip shows frame
			// start plus 2.
			currentFrameOffset = currentFrameOffset % animFrames;
			currentFrame = startAnim + currentFrameOffset;
		}
		else
		{
			currentFrame = Mathf.Clamp(startAnim + currentFrameOffset, startAnim, endAnim);
		}


		// Vertices are only copied when the frame changes and the mesh is visible; lastFrame is
		// kept only when visible so a hidden change is applied on the next visible update.
		if (currentFrame != lastFrame && visible)
		{
			Vector3[] verts = mesh.vertices;
			
			// this assume's the vert count is higher in the mesh than in the animation
			// so the remainder will be ignored
			for (int pi = 0; pi < data.numPoints; pi++)
			{
				if (vertMap[pi] == null)
				{
					// Means this cached vert has no matching vert in the
					// mesh, a possible symptom of the animation asset not
					// being bound to the same object as the mesh data asset.
					continue;
				}
				
				for (int mi = 0; mi < vertMap[pi].Count; mi++)
				{
					int uvi = vertMap[pi][mi];
					// Every mesh vertex mapped to this cache point takes the same position.
					verts[uvi] = data.samples[currentFrame][pi];
				}
			}
	
			// Mesh.vertices returns a copy, so the edited array has to be assigned back for the
			// change to apply.
			mesh.vertices = verts;
		}

		if (visible)
		{
			lastFrame = currentFrame;
		}
	}
}
