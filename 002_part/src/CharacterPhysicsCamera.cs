/*
 * Keeps the camera on an arc behind cameraTarget. It rises toward upperAngle when the low view is
 * blocked and sinks back to lowerAngle when the view is clear. Each fixed step places a goal
 * point, rotated about the target's right axis from its backward direction, and eases the camera
 * toward it, and each frame the camera turns to face the target.
 */
using UnityEngine;

public class CharacterPhysicsCamera : MonoBehaviour {

  public Transform cameraTarget;
  public float cameraLerpSpeed = 12.0f;
  public SphereCollider innerBounds;
  public SphereCollider outerBounds;

  public float upperAngle = 80.0f;
  public float lowerAngle = 0.0f;

  public float cameraMoveAcceleration = 3.0f;
  public float maxCameraMoveSpeed = 10.0f;

  public LayerMask raycastLayerMask;

  private SphereCollider cameraCollider;

  private Ray rayTargetToCamera;
  private Ray rayTargetToLower;
  private RaycastHit rayTargetToLowerHit;
  private RaycastHit rayTargetToCameraHit;
  private bool obstructed;

  private Vector3 desiredPosition;
  private float desiredAngle;
  private float cameraMoveSpeed;

  private Color debugToTargetLineColor;

  private void Start() {
    cameraCollider = GetComponent<SphereCollider>();

    // Initialize these values to prepare to lerp.
    desiredPosition = transform.position;
  }

  private void Update() {
    transform.LookAt(cameraTarget);
  }

  private void FixedUpdate() {
    UpdateHeightCorrect();
  }

  private void UpdateHeightCorrect() {
    // Despite its name, this vector points from the target to the last desired camera position.
    Vector3 cameraToTarget = desiredPosition - cameraTarget.position;
    Vector3 targetToCamera = -cameraTarget.forward;

    Vector3 lowerVector = Quaternion.AngleAxis(lowerAngle, cameraTarget.right) * targetToCamera.normalized;
    Vector3 upperVector = Quaternion.AngleAxis(upperAngle, cameraTarget.right) * targetToCamera.normalized;

    rayTargetToLower = new Ray(cameraTarget.position, lowerVector.normalized);

    // Sweeps the camera's sphere along the lowerAngle direction, out to the outer radius plus the
    // camera radius, to decide whether the low view is blocked.
    if (Physics.SphereCast(rayTargetToLower, cameraCollider.radius, out rayTargetToLowerHit, outerBounds.radius + cameraCollider.radius, raycastLayerMask)) {
      debugToTargetLineColor = Color.red;
      obstructed = true;
    } else {
      debugToTargetLineColor = Color.green;
      obstructed = false;
    }

    Vector3 testVector;
    float testDesiredAngle = 0.0f;
    float testDesiredMoveSpeed = maxCameraMoveSpeed;
    if (obstructed) {
      // We want to move to upperAngle, unless we cannot.
      rayTargetToCamera = new Ray(cameraTarget.position, cameraToTarget.normalized);
      testDesiredAngle = upperAngle;
      // If the path to the current desired position is already clear, the speed goal drops to 0,
      // so the angle holds rather than climbing further.
      if (!Physics.SphereCast(rayTargetToCamera, cameraCollider.radius, out rayTargetToCameraHit, outerBounds.radius + cameraCollider.radius, raycastLayerMask)) {
        testDesiredMoveSpeed = 0.0f;
      }
    } else {
      // Bring the camera back down to where it started.
      testDesiredAngle = lowerAngle;
    }

    // The speed eases toward its goal and then sets how fast desiredAngle eases. For example, at
    // speed 10 with a 0.02 s step, the angle closes 20% of its gap.
    cameraMoveSpeed = Mathf.Lerp(cameraMoveSpeed, testDesiredMoveSpeed, cameraMoveAcceleration * Time.deltaTime);
    cameraMoveSpeed = Mathf.Clamp(cameraMoveSpeed, 0.0f, maxCameraMoveSpeed);

    desiredAngle = Mathf.Lerp(desiredAngle, testDesiredAngle, Time.deltaTime * cameraMoveSpeed);

    // Positive angles about the target's right axis lift the backward vector, and 0 is level
    // behind the target.
    testVector = Quaternion.AngleAxis(desiredAngle, cameraTarget.right) * targetToCamera.normalized;

    // With an outer radius of 5 and a camera radius of 0.5, the goal sits 4.5 from the target,
    // which keeps the camera sphere inside the outer bounds.
    desiredPosition = cameraTarget.position + (testVector.normalized * (outerBounds.radius - cameraCollider.radius));

    Debug.DrawRay(cameraTarget.position, lowerVector * outerBounds.radius, debugToTargetLineColor);
    Debug.DrawRay(cameraTarget.position, upperVector * outerBounds.radius, Color.magenta);
    Debug.DrawLine(cameraTarget.position, desiredPosition, Color.yellow);

    transform.position = Vector3.Lerp(transform.position, desiredPosition, Time.deltaTime * cameraLerpSpeed);
  }
}
