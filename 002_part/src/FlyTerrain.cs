/*
 * Orbits a child object, a balloon, around this pivot at a fixed radius, with a bobbing height.
 * During jetpack flight or hang gliding, it pushes the player's Rigidbody sideways when the player
 * comes within playerRepulsionDistance. Player events turn the push on and off.
 */
using UnityEngine;

public class FlyTerrain : MonoBehaviour {

  public Transform child = null;
  public float height = 20.0f;
  public float heightVariation = 4.0f;
  public float heightVariationSpeed = 1.0f;
  public float radius = 20.0f;
  public float angularSpeed = 1.0f;
  public float angle = 0.0f;
  public float playerRepulsionDistance = 30.0f; 
  public float maxRepulsionForce = 10.0f;
  private Rigidbody playerBody;
  private GameObject balloon;
  private bool repulsionActive = false;

  void Start ()
  {
    if(child == null)
      child = transform.GetChild(0);

    // The player's Rigidbody is taken from the parent of the character transform.
    playerBody = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform.parent.gameObject.GetComponent<Rigidbody>();
    balloon = transform.GetChild(0).gameObject;
  }

  void OnEnable()
  {
    CustomEvents.JetPackLaunchDone += CustomEvents_JetPackLaunchDone;
    CustomEvents.JetPackExitStarted += CustomEvents_JetPackExit;
    CustomEvents.PlayerHangGliderJumpDone += CustomEvents_PlayerHangGliderJumpDone;
    CustomEvents.HangGliderBailout += CustomEvents_HangGliderBailout;
    CustomEvents.PlayerHangGliderStopColliding += CustomEvents_PlayerHangGliderStopColliding;
  }

  void OnDisable()
  {
    CustomEvents.JetPackLaunchDone -= CustomEvents_JetPackLaunchDone;
    CustomEvents.JetPackExitStarted -= CustomEvents_JetPackExit;
    CustomEvents.PlayerHangGliderJumpDone -= CustomEvents_PlayerHangGliderJumpDone;
    CustomEvents.HangGliderBailout -= CustomEvents_HangGliderBailout;
    CustomEvents.PlayerHangGliderStopColliding -= CustomEvents_PlayerHangGliderStopColliding;
  }

  void CustomEvents_JetPackLaunchDone(GameObject player)
  {
    // Repulsion is on after a jetpack launch or hang-glider jump. It is off after a jetpack exit,
    // a bailout, or the end of hang-glider collisions.
    repulsionActive = true;
  }

  void CustomEvents_JetPackExit(GameObject player)
  {
    repulsionActive = false;
  }

  void CustomEvents_PlayerHangGliderJumpDone(GameObject player)
  {
    repulsionActive = true;
  }

  void CustomEvents_HangGliderBailout()
  {
    repulsionActive = false;
  }

  void CustomEvents_PlayerHangGliderStopColliding(GameObject player)
  {
    repulsionActive = false;
  }

  void FixedUpdate ()
  {
    child.localPosition = new Vector3(radius, height + heightVariation * Mathf.Sin(Time.time * heightVariationSpeed), 0.0f);

    // The angle is in degrees, as Quaternion.AngleAxis expects, and it keeps growing without
    // wrapping.
    angle += angularSpeed * Time.deltaTime;
    this.transform.rotation = Quaternion.AngleAxis(angle, Vector3.up);

    if(!repulsionActive)
      return;

    Vector3 playerDisplacement = balloon.transform.position - playerBody.position;

    if(playerDisplacement.sqrMagnitude >= playerRepulsionDistance * playerRepulsionDistance)
      return;

    // The cross product with up is horizontal and perpendicular to the displacement, so the player
    // is pushed around the balloon, not straight away from it.
    Vector3 cross = Vector3.Cross(playerDisplacement, Vector3.up);
    // The force falls off linearly from maxRepulsionForce at zero distance to zero at the
    // repulsion distance. At 15 of 30 with a maximum of 10, the factor is 5. The cross vector's
    // own length scales it further.
    float forceMagnitude = (playerRepulsionDistance - playerDisplacement.magnitude) / playerRepulsionDistance * maxRepulsionForce;
    playerBody.AddForce(cross * forceMagnitude);
  }
}
