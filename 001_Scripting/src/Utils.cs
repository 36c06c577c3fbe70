using UnityEngine;
using System.Collections;
using Scripting;

//
//  Various miscellaneous utility methods
//
public static class Utils
{
	/// <summary>
	/// Each layer id and mask below stays -1 until the static constructor replaces it with a value
	/// looked up by layer name.
	/// </summary>
	public static readonly int worldLayerId 				= -1;
	public static readonly int worldRayCastMask 			= -1;
	
	public static readonly int playerLayerId 				= -1;
	public static readonly int playerRayCastMask			= -1;

	public static readonly int worldAndPlayerRayCastMask 	= -1;
	
	public static readonly int envObjectsLayerId 			= -1;
	public static readonly int envObjectsRayCastMask 		= -1;

	public static readonly int occludingEnvObjectsLayerId 		= -1;
	public static readonly int occludingEnvObjectsRayCastMask 	= -1;
	
	public static readonly int worldAndEnvObjectsRayCastMask	= -1;
	// Ground is the World layer.
	public static readonly int groundRayCastMask			= -1;
	
	public static readonly int uiRayCastMask 				= -1;
	
	public static readonly int atmosphereLayerId			= -1;
	public static readonly int atmosphereRayCastMask		= -1;
	
	public static readonly int tapableLayerId				= -1;
	public static readonly int tapableRayCastMask			= -1;

	public static readonly int tapableIgnorePlayerLayerId			= -1;
	public static readonly int tapableIgnorePlayerRayCastMask		= -1;

	public static readonly int uiRayCastMaskId 				= -1;

	static Utils()
	{
		worldLayerId 			= LayerMask.NameToLayer("World");
		playerLayerId 			= LayerMask.NameToLayer("Player");
		envObjectsLayerId 		= LayerMask.NameToLayer("EnvObjects");
		occludingEnvObjectsLayerId 		= LayerMask.NameToLayer("OccludingEnvObjects");
		atmosphereLayerId 		= LayerMask.NameToLayer("Atmosphere");
		tapableLayerId 			= LayerMask.NameToLayer("Tapable");
		tapableIgnorePlayerLayerId 	= LayerMask.NameToLayer("TapableIgnorePlayer");
		uiRayCastMaskId 		= LayerMask.NameToLayer("UI");

		// NameToLayer returns -1 for an unknown layer name, so the shift then yields 1 << 31
		// rather than an empty mask.
		worldRayCastMask 		= 1 << worldLayerId;
		playerRayCastMask 		= 1 << playerLayerId;
		envObjectsRayCastMask	= 1 << envObjectsLayerId;
		occludingEnvObjectsRayCastMask	= 1 << occludingEnvObjectsLayerId;
	
		// Combined masks are built from the single-layer masks, so they must be computed after
		// those.
		worldAndPlayerRayCastMask	= worldRayCastMask  | playerRayCastMask;
		worldAndEnvObjectsRayCastMask	= worldRayCastMask  | envObjectsRayCastMask;
		groundRayCastMask		= worldRayCastMask;
		atmosphereRayCastMask	= 1 << atmosphereLayerId;

		tapableRayCastMask		= 1 << tapableLayerId;
		tapableIgnorePlayerRayCastMask		= 1 << tapableIgnorePlayerLayerId;

		uiRayCastMask			= 1 << uiRayCastMaskId;
	}
	
	/// <summary>
	/// The world layer is always added, so callers only pass the extra layers they want hit as
	/// well.
	/// </summary>
	public static RaycastHit? RaycastWorldAndMask( Vector3 pt, Vector3 worldSpaceDirection, int mask, float backupAmount = 1000f, float distance = 1000000f)
	{
		mask |= Utils.worldRayCastMask;
		return RaycastLayerMask( pt, worldSpaceDirection, mask, backupAmount, distance);
	}
	
	public static RaycastHit? RaycastWorld( Vector3 pt, Vector3 worldSpaceDirection, float backupAmount = 1000f, float distance = 1000000f)
	{
		return RaycastLayerMask( pt, worldSpaceDirection, Utils.worldRayCastMask, backupAmount, distance);
	}

	public static RaycastHit? RaycastEnvObjects( Vector3 pt, Vector3 worldSpaceDirection, float backupAmount = 1000f, float distance = 1000000f)
	{
		return RaycastLayerMask( pt, worldSpaceDirection, Utils.envObjectsRayCastMask, backupAmount, distance);
	}

	/// <summary>
	/// The ray starts backupAmount behind pt along the direction, so surfaces slightly above or
	/// behind pt are still hit. With the defaults it starts 1000 units back.
	/// </summary>
	public static RaycastHit? RaycastLayerMask( Vector3 pt, Vector3 worldSpaceDirection, int layerMask, float backupAmount = 1000f, float distance = 1000000f)
	{
		Vector3 bPoint = pt + (-worldSpaceDirection * backupAmount);

		RaycastHit hitInfo;

		bool hit = Physics.Raycast(bPoint, worldSpaceDirection, out hitInfo, distance, layerMask);
		if(hit)
			return hitInfo;
		return null;
	}

	/// <summary>
	/// Same back-off rule as RaycastLayerMask, but sweeps a sphere of sphereCastRadius, so thin
	/// gaps are not seen through.
	/// </summary>
	public static RaycastHit? SpherecastLayerMask( Vector3 pt, Vector3 worldSpaceDirection, int layerMask, float backupAmount = 1000f, float distance = 1000000f, float sphereCastRadius = 1f)
	{
		Vector3 bPoint = pt + (-worldSpaceDirection * backupAmount);

		RaycastHit hitInfo;

		bool hit = Physics.SphereCast(bPoint, sphereCastRadius, worldSpaceDirection, out hitInfo, distance, layerMask);
		if(hit)
			return hitInfo;
		return null;
	}

	/// <summary>
	/// Occluding env objects are part of the mask, so they block sight while ordinary env objects
	/// do not. The default backupAmount of 0 starts the cast at pt itself.
	/// </summary>
	public static bool CanSeePlayer( Vector3 pt, Vector3 worldSpaceDirection, float backupAmount = 0f, float distance = 50000f, bool doSphereCast = false, float sphereCastRadius = 1f)
	{
		int layerMask = worldRayCastMask | playerRayCastMask | occludingEnvObjectsRayCastMask;

		RaycastHit? hit = null;

		if(doSphereCast)
			hit = SpherecastLayerMask (pt, worldSpaceDirection, layerMask, backupAmount, distance, sphereCastRadius);
		else
			hit = RaycastLayerMask(pt, worldSpaceDirection, layerMask, backupAmount, distance);

		if(!hit.HasValue)
		{
			if(Debug.isDebugBuild)
			{
				Debug.DrawLine(pt, pt + worldSpaceDirection * 100f, Color.red);
				Debug.LogWarning("Player raycast missed");
			}
			return false;
		}

		// True only when the first collider hit is on the player layer, not the world or an
		// occluder.
		return hit.Value.collider.gameObject.layer == playerLayerId;
	}

	/// <summary>
	/// A miss counts as above ground, so positions past the edge of the terrain still pass.
	/// </summary>
	public static bool IsAboveGround( Vector3 wsPos, Vector3 down, float backAmount = 10000f)
	{
		RaycastHit? hit = Utils.RaycastWorld(wsPos, down, backAmount);
		if(hit.HasValue)
			return hit.Value.point.y < wsPos.y;

		return true;
	}

	/// <summary>
	/// The higher hit wins first. Hits closer together than breakDistance go to the higher point,
	/// and otherwise the one nearer pt is returned.
	/// </summary>
	public static RaycastHit? RayCastWorldOrEnvObjects(Vector3 pt, Vector3 worldSpaceDirection, float backupAmount = 1000f, float distance = float.MaxValue, float breakDistance = 1f)
	{
		RaycastHit? worldHit = Utils.RaycastWorld(pt, worldSpaceDirection, backupAmount, distance);
		if(!worldHit.HasValue)
			Debug.LogWarning("Failed to raycast world at position: " + pt);

		RaycastHit? envObjHit = Utils.RaycastEnvObjects(pt, worldSpaceDirection, backupAmount, distance);
		if(!envObjHit.HasValue)
			return worldHit;

		if(!worldHit.HasValue)
			return envObjHit;

		float worldDist = Vector3.Distance(pt, worldHit.Value.point);
		float envObjectDist =Vector3.Distance(pt, envObjHit.Value.point) ;
		float worldEnvObjectDist = Vector3.Distance(worldHit.Value.point, envObjHit.Value.point);
	
		if(worldHit.Value.point.y > envObjHit.Value.point.y)
			return worldHit;

		if(worldEnvObjectDist < breakDistance)
		{
			if(worldHit.Value.point.y < envObjHit.Value.point.y)
				return envObjHit;
			return worldHit;
		}

		return worldDist < envObjectDist ? worldHit : envObjHit; 
	}

	public static Vector3 RaycastMoveWorldSpace( Vector3 currentPosition, Vector3 displacement, Vector3 down, int iterations = 2, float errorThreshold = 0.001f, float backAmount = 1000f)
	{
		// The start is snapped to the surface first, so the displacement is measured from ground
		// level.
		RaycastHit? hit = Utils.RayCastWorldOrEnvObjects(currentPosition, down, backAmount, float.MaxValue, 1f);
		
		if(!hit.HasValue)
		{
			Debug.Log("Failed to raycast world at position: " + currentPosition);
			return currentPosition;
		}
		
		currentPosition = hit.Value.point;
		
		float originalDisplacementMag = displacement.magnitude;
		Vector3 newPosition = currentPosition + displacement;
		
		// This second probe tests only the world layer, unlike the first and the iterations, which
		// include env objects.
		hit = Utils.RaycastWorld(newPosition, down, 10000f);
		
		if(!hit.HasValue)
		{
			Debug.Log("Failed to raycast world at position: " + newPosition);
			return currentPosition;
		}
		
		newPosition = hit.Value.point;
		
		//
		//  Iterate to see if we can come closer to the intended distance
		//
		for(int i = 0; i < iterations; i++)
		{
			displacement = newPosition - currentPosition;
			float newDisplacementMag = displacement.magnitude;
			
			// On a slope the ground distance grows beyond the requested length. For example,
			// moving 1 unit flat onto ground 1 unit higher gives about 1.41, an error of 0.41.
			float displacementError = newDisplacementMag - originalDisplacementMag;
			
			if(Mathf.Abs(displacementError) < errorThreshold )
				return newPosition;
			
			//
			//  Did the merry-go-round, try again with approximated height
			//
			hit = RayCastWorldOrEnvObjects(currentPosition + (displacement.normalized * originalDisplacementMag), down, backAmount, float.MaxValue, 1f);
			
			if(!hit.HasValue)
			{
				Debug.Log("Failed to raycast world at position: " + (currentPosition + (displacement.normalized * originalDisplacementMag)));
				return currentPosition;
			}
			
			newPosition = hit.Value.point;
		}
		
		return newPosition;
	}

	/// <summary>
	/// Returns only the horizontal direction of upward slope, with y always 0. It is zero on flat
	/// ground or when any probe misses.
	/// </summary>
	public static Vector3 WorldGradient(Vector3 wsPos, float delta = 0.01f )
	{
		RaycastHit? hit = Utils.RaycastWorld(wsPos, Vector3.down, 1000f);

		RaycastHit? hitDelta1 = Utils.RaycastWorld(wsPos + new Vector3(delta, 0f, 0f), Vector3.down, 1000f);
		RaycastHit? hitDelta2 = Utils.RaycastWorld(wsPos + new Vector3(0f, 0f, delta), Vector3.down, 1000f);

		if(!hit.HasValue || !hitDelta1.HasValue || !hitDelta2.HasValue)
		{
			if(Debug.isDebugBuild)
				Debug.LogWarning("Failed to raycast world from position: " + wsPos + "!");
			return Vector3.zero;
		}

		float firstY = hit.Value.point.y;

		float x1 = hitDelta1.Value.point.y - firstY;
		float y1 = hitDelta2.Value.point.y - firstY;

		Vector3 normal = new Vector3(x1, 0f, y1).normalized;
		return normal;
	}

	/// <summary>
	/// Returns radians, positive when the ground rises along direction. It returns 0 when either
	/// probe misses.
	/// </summary>
	public static float AngleOfIncline(Vector3 wsPos, Vector3 direction, float delta = 0.01f )
	{
		RaycastHit? hit = Utils.RaycastWorld(wsPos, Vector3.down, 1000f);
		
		RaycastHit? hitDelta1 = Utils.RaycastWorld(wsPos + direction.normalized * delta, Vector3.down, 1000f); 

		if(!hit.HasValue || !hitDelta1.HasValue)
		{
			if(Debug.isDebugBuild)
				Debug.LogWarning("AngleOfIncline() Failed to raycast world from position: " + wsPos + "!");
			return 0f;
		}

		float deltaY = hitDelta1.Value.point.y - hit.Value.point.y;

		return Mathf.Atan2(deltaY, delta);
	}

	/// <summary>
	/// Up is kept exact and forward is projected onto the plane normal to it. A forward parallel to
	/// up gives a zero cross product and no usable direction.
	/// </summary>
	public static Quaternion LookRotationUpPriority( this Vector3 forward, Vector3 up )
	{
		if(forward.magnitude < 0.5f && Debug.isDebugBuild)
			Debug.LogWarning("Bad forward vector");

		Vector3 right = Vector3.Cross(up,forward).normalized;
		Vector3 direction = Vector3.Cross(right, up).normalized;
		
		Quaternion rotation = Quaternion.LookRotation(direction,up);

		return rotation;
	}

	public static void SetRenderingActive(Transform t, bool active)
	{
		if(t.GetComponent<Renderer>() != null)
			t.GetComponent<Renderer>().enabled = active;
		
		for(int i = 0 ;i < t.childCount ; i++)
		{
			Transform child = t.GetChild(i);
			
			if(child != null)
				SetRenderingActive(child, active);
		}
	}

	public static IEnumerator NextFrame( System.Action func )
	{
		yield return null;
		func();
	}

	public static Vector3 BackUpLocalSpace( Transform t, float amount )
	{
		// Column 2 of localToWorldMatrix is the local z axis in world space, with scale included,
		// so amount is in local units.
		Vector3 localZ = (Vector3)t.localToWorldMatrix.GetColumn(2);
		return t.position + (localZ * -amount);
	}

	public static Vector3 SnapToSphere( Vector3 v, float radius )
	{
		return v.normalized * radius;
	}

	public static void ResetLocalOnTransform( Transform t)
	{
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
	}

	public static IEnumerator AfterDelay( float secondsToWait, System.Action action)
	{
		yield return new WaitForSeconds(secondsToWait);
		action();
	}

	/// <summary>
	/// The extra yield delays the first scale change by one frame. Setting totalTime to 0 divides
	/// by zero.
	/// </summary>
	public static IEnumerator ScaleOverTimeCoroutine( Transform t, IController controller, float totalTime)
	{
		float startTime = Time.time;
		float factor = 0f;

		yield return null;

		while(true)
		{
			factor = Mathf.Clamp01( (Time.time - startTime) / totalTime );	

			float scaleValue = controller.GetValue ( factor );

			t.localScale = new Vector3(scaleValue,scaleValue,scaleValue);

			// Clamp01 makes the factor exactly 1 at the end, so this exact comparison does end the
			// loop.
			if(factor == 1f)
				break;

			yield return null;
		}
	}

	public static IEnumerator ScaleOverTimeCoroutine( Transform t, IController controller, float totalTime, System.Action whenComplete)
	{
		float startTime = Time.time;
		float factor = 0f;
		
		yield return null;
		
		while(true)
		{
			factor = Mathf.Clamp01( (Time.time - startTime) / totalTime );	
			
			float scaleValue = controller.GetValue ( factor );
			
			t.localScale = new Vector3(scaleValue,scaleValue,scaleValue);
			
			if(factor == 1f)
				break;
			
			yield return null;
		}

		whenComplete();
	}

	public static IEnumerator PlaySoundAfterDelay( AudioSource audioSource, float frame, float fps)
	{
		// Converts an animation frame number to seconds, so frame 30 at 30 fps plays after 1
		// second.
		yield return new WaitForSeconds(frame / fps);
		audioSource.Play();
	}
	
	public static IEnumerator PlaySoundAfterDelay( AudioSource audioSource, float delay)
	{
		yield return new WaitForSeconds(delay);
		audioSource.Play();
	} 

	/// <summary>
	/// Projects onto the XZ plane, with z taking the place of the 2D y.
	/// </summary>
	public static int LineCircleIntersection2DXZ( Vector3 linePoint1, Vector3 linePoint2, float radius, ref Vector2[] results)
	{
		return LineCircleIntersection2D(linePoint1.x, linePoint1.z, linePoint2.x, linePoint2.z, radius, ref results);
	}

	public static int LineCircleIntersection2D( Vector2 linePoint1, Vector2 linePoint2, float radius, ref Vector2[] results)
	{
		return LineCircleIntersection2D(linePoint1.x, linePoint1.y, linePoint2.x, linePoint2.y, radius, ref results);
	}
	
	/// <summary>
	/// Intersects the infinite line through the two points with a circle of the given radius
	/// centred at the origin. Results needs at least two elements, and both are written whenever
	/// delta is at least 0.
	/// </summary>
	public static int LineCircleIntersection2D(float x1, float y1, float x2, float y2, float radius, ref Vector2[] results)
	{
		float dx = x2 - x1;
		float dy = y2 - y1;
		float dr = radius;
		float D = Mathf.Sqrt(dx*dx + dy*dy);
		float Dsq = D*D;
		float dr_sq = dr*dr;
		float det = x1*y2 - x2*y1;
		float det_sq = det*det;
		float delta = dr_sq * Dsq - det_sq;
		
		
		// A negative discriminant means the line misses the circle, and results is left untouched.
		if(delta < 0)
			return 0;
		
		float sqrt_delta = Mathf.Sqrt( dr_sq * Dsq - det_sq );
		
		float one_over_Dsq = 1.0f / Dsq;
		
		// Sign(dy) is never 0 in Unity, since it returns 1 for 0, so horizontal lines still give
		// two distinct points.
		float x_plus = (det*dy + Mathf.Sign(dy)*dx*sqrt_delta) * one_over_Dsq;
		float x_minus = (det*dy-Mathf.Sign(dy)*dx*sqrt_delta) * one_over_Dsq; 
		float y_plus = (-det*dx + Mathf.Abs(dy)*sqrt_delta) * one_over_Dsq;
		float y_minus = (-det*dx - Mathf.Abs(dy) * sqrt_delta) * one_over_Dsq;
		
		results[0].Set(x_plus, y_plus);
		results[1].Set(x_minus, y_minus);
		
		
		// A near-zero discriminant means the line is tangent. Both slots then hold the same point.
		if(Mathf.Abs(delta) < 0.000001f)
			return 1;
		
		return 2;
	}
	
	//
	//  Rotate a point about an axis
	//
	public static Vector3 RotateAroundPoint( Vector3 wsPoint, Vector3 wsRotationOrigin, Vector3 wsAxis, float angleDegrees )
	{
		Vector3 center = wsPoint - wsRotationOrigin;
		
		Vector3 finalPoint = Quaternion.AngleAxis( angleDegrees, wsAxis) * center;
		
		return finalPoint + wsRotationOrigin;
	}
	
	public static float GetLocalToWorldScale( Transform transform)
	{
		// Only the local y axis is measured, so this assumes uniform scale.
		Vector3 localYInWorldScale = transform.localToWorldMatrix.MultiplyVector(Vector3.up);
		return localYInWorldScale.magnitude;
	}
	
	public static float GetWorldToLocalScale( Transform transform)
	{
		Vector3 localYInWorldScale = transform.worldToLocalMatrix.MultiplyVector(Vector3.up);
		return localYInWorldScale.magnitude;
	}

	public static bool CloseToZero( this Vector3 v, float epsilon = 0.000001f)
	{
		return Mathf.Abs(v.magnitude) <= epsilon;
	}
	
	public static bool CloseToZeroFast( this Vector3 v, float epsilon = 0.000001f)
	{
		if(Mathf.Abs(v.x) > epsilon)
			return false;
			
			if(Mathf.Abs(v.y) > epsilon)
			return false;
			
			if(Mathf.Abs(v.z) > epsilon)
			return false;
			
			return true;
	}
	
	public static bool IsBadVector(Vector3 vec)
	{
		return
			float.IsInfinity(vec.x)
				|| float.IsNaN(vec.x)
				|| float.IsInfinity(vec.y)
				|| float.IsNaN(vec.y)
				|| float.IsInfinity(vec.z)
				|| float.IsNaN(vec.z);
	}

	public static bool IsBadQuaternion(Quaternion quat)
	{
		return
			float.IsInfinity(quat.x)
				|| float.IsNaN(quat.x)
				|| float.IsInfinity(quat.y)
				|| float.IsNaN(quat.y)
				|| float.IsInfinity(quat.z)
				|| float.IsNaN(quat.z)
				|| float.IsInfinity(quat.w)
				|| float.IsNaN(quat.w);
	}

	public static Color GlobeSurfaceSample( Texture2D map, Vector3 normalizedPosition)
	{
		// Expects a unit vector, because Asin needs y in -1..1. Longitude -pi..pi and latitude
		// -pi/2..pi/2 map to 0..1.
		float lat = Mathf.Asin(normalizedPosition.y);
		float lon = Mathf.Atan2(normalizedPosition.z, normalizedPosition.x);
		
		Vector2 texCoord;
		
		texCoord.x = (lon + Mathf.PI) / (2 * Mathf.PI);
		texCoord.y = (lat + Mathf.PI*0.5f)/ Mathf.PI;
		
		// Rounding can give width or height exactly, one past the last pixel, and the result then
		// depends on the texture wrap mode.
		int x = Mathf.RoundToInt(map.width * texCoord.x);
		int y = Mathf.RoundToInt(map.height * texCoord.y);

		return map.GetPixel(x,y);
	}

	public static void LerpTransform( Vector3 fromPos, Quaternion fromRot, Vector3 toPos, Quaternion toRot, Transform output, float t)
	{
		output.rotation = Quaternion.Slerp(fromRot,toRot,t);
		output.position = Vector3.Lerp(fromPos, toPos, t);
	}
	
	public static void LerpTransform( Transform from, Transform to, Transform output, float t)
	{
		LerpTransform (from.position, from.rotation, to.position, to.rotation, output, t);
	}
	
	/// <summary>
	/// Only Android honors the duration. Every other platform gets the default Handheld vibration.
	/// </summary>
	public static void CustomVibration(long milliseconds = 100 )
	{
		if (Application.platform == RuntimePlatform.Android) 
		{
			AndroidUtils.CustomVibration(milliseconds);
		}
		else
		{
			Handheld.Vibrate();
		}
	}

	public static float ArrayAverage(float[] arr)
	{
		float sum = 0f;
		for( int i = 0 ; i < arr.Length; i++)
		{
			sum += arr[i];
		}
		// An empty array divides 0 by 0 and returns NaN.
		sum /= arr.Length;

		return sum;
	}
}
