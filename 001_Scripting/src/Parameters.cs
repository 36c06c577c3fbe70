/// <summary>
/// Groups tunable settings and per-run state into plain serializable classes with public fields, so
/// Unity can show and save them as nested fields in the inspector. The classes hold no logic; other
/// code reads and writes their fields directly.
/// </summary>
[System.Serializable]
public class WalkAnimationSpeeds
{
	public float NotWalkingSpeed = .00001f;
	public float WalkingSpeed = 1.00001f;
	public float RunningSpeed = 10.00001f;
}
[System.Serializable]
public class WaterParameters
{
	public bool inWater = false;
	public float waterDepthScale = 2.2f;	// from nothing to fully going in
    public float landThresholdEnter = .1f;   // 10% of advancing speed
    public float landThresholdLeave = .15f;   // 15% of retreating speed
	public float waterDepthMaxOut = .9f;	// from going in to totally submerged
	public float waterBobSpeed = 1f;
	public float waterBobHeightPercent = .1f;	// of height
}
[System.Serializable]
public class JumpParameters
{
	public float jumpHeight = 3f;
	public float jumpScale = 1;
}
[System.Serializable]
public class CameraParameters
{
	public float defaultFieldOfView = 60f;
    public float height = 10f;
    public float followDistance = 10f;
    public float lookAtHeight = 9f;
    public float lookDampening = 10f;
}
[System.Serializable]
public class BalloonParameters
{
    public float grabAnimationTime = 1.5f;
    public float landAnimationTime = 1.5f;
    public float risingStartTime = 1.5f;
    public float maxHeight = 100f;
    public float riseSpeed = 30f;
    public float fallAcceleration = 30f;
    public float maxFallSpeed = 60f;
    /// <summary>
    /// The field name is used as the serialized key, so renaming it drops values already saved
    /// under the current spelling.
    /// </summary>
    public float fieldOfViewExand = 15f;
    public float additionalCameraHeight = 3f;
    public float minPopHeight = .15f; // a % of max height, only pop allowed below this
}
[System.Serializable]
public class BalloonState
{
    /// <summary>
    /// A new instance starts in the grab phase with every other flag false and every numeric field
    /// at zero.
    /// </summary>
    public bool grabbingBalloon = true;
    public bool rising = false;
    public bool popped = false;
    public bool falling = false;
    public bool complete = false;
    public float height;
    public float heightPercent;
    public float popHeight;
    public float popHeightPercent;
    public float speed;
}
