/*
 * Gives one flock member its steering and movement around a planet centred at the world origin.
 * The owning flock calls Update once per frame and passes every member in. On full-compute frames
 * the member sums separation, alignment, cohesion and player-avoidance forces, then adds a pull
 * toward the parent's position. On the frames in between it reuses the stored flock acceleration,
 * without the bound pull. Each frame the velocity is turned to stay tangent to the sphere and
 * capped, the position advances, and the transform is clamped into an altitude shell.
 */
using UnityEngine;

public class Animal
{
  private Flock.AnimalSettings settings;
  private Vector3 lastLocation;
  private GameObject gameObject;
  private SharedProperties sharedProperties = null;
  private Transform player;
  private float nextUpdateTime;
  private Vector3 previousAcceleration;

  public Animal(GameObject gameObject, Vector3 initialLocation, Flock.AnimalSettings settings, SharedProperties sharedProperties)
  {
    this.gameObject = gameObject;
    this.settings = settings;
    this.sharedProperties = sharedProperties;
    Acceleration = Vector3.zero;
    Location = initialLocation;
    lastLocation = Location;
    // The start velocity points in a random direction in the XZ plane at maxSpeed, before it is
    // turned to match the radial up at the start position.
    float randAngle = Random.value * 2 * Mathf.PI;
    Velocity = new Vector3(Mathf.Cos(randAngle), 0.0f, Mathf.Sin(randAngle)) * this.settings.maxSpeed;

    Vector3 locationNorm = Location.normalized;
    // The same rotation is applied to the velocity and to the model, so both treat the direction
    // away from the world origin as up.
    Quaternion rot = Quaternion.FromToRotation(this.gameObject.transform.up, locationNorm);
    Velocity = rot * Velocity;

    this.gameObject.transform.rotation *= rot;
    player = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform;

    // Full flock recomputation is throttled to once per updateEverySec; the first one is due one
    // interval after construction.
    nextUpdateTime = Time.time + settings.updateEverySec;
  }

  public Vector3 Location { get; private set; }
  public Vector3 Velocity { get; private set; }
  public Vector3 Acceleration { get; private set; }

  /// <summary>
  /// Steering toward a target is the desired velocity at maxSpeed minus the current velocity,
  /// capped at maxForce. For example, with maxSpeed 100, maxForce 0.03 and zero velocity, a target
  /// along +X gives (100,0,0), which is capped to (0.03,0,0).
  /// </summary>
  private Vector3 Seek(Vector3 target)
  {
    Vector3 desired = target - Location;
    Vector3 desiredNorm = desired.normalized;
    desiredNorm *= settings.maxSpeed;
    Vector3 steer = desiredNorm - Velocity;
    steer = Vector3.ClampMagnitude(steer, settings.maxForce);
    return steer;
  }

  public void Update(Animal[] animals)
  {
    bool lowFpsCompute = true;

    if(Time.time >= nextUpdateTime)
    {
      lowFpsCompute = false;
      nextUpdateTime = Time.time + settings.updateEverySec;
    }

    if(lowFpsCompute)
    {
      // On in-between frames the last full acceleration is replayed. That stored value was taken
      // before EnforceBounds ran, so the bound pull only acts on full-compute frames.
      Acceleration = previousAcceleration;
      ApplyFlockAcceleration();
    }
    else
    {
      CalculateFlockAcceleration(animals);
      // This snapshot is taken before EnforceBounds adds its pull, so only the flocking forces are
      // replayed on the cheaper frames.
      previousAcceleration = Acceleration;
      EnforceBounds();
      ApplyFlockAcceleration();
    }
    EnforceHeight();
  }

  private void CalculateFlockAcceleration(Animal[] animals)
  {
    Vector3 separation = Vector3.zero;
    int separationCount = 0;
    Vector3 velocity = Vector3.zero;
    int alignCount = 0;
    Vector3 location = Vector3.zero;

    for(int i=0; i < animals.Length; i++)
    {
      Animal animal = animals[i];
      // The squared distance avoids a square root. The d > 0 checks skip this animal itself, and
      // also any member at exactly the same spot.
      float d = (Location - animal.Location).sqrMagnitude;
      if(d > 0 && d < settings.desiredSeparation * settings.desiredSeparation)
      {
        Vector3 v = (Location - animal.Location);
        v = v.normalized;
        // The unit vector is divided by the squared distance, so near members push much harder. At
        // distance 2, d is 4, and the contribution is 0.25 units.
        v /= d;
        separation += v;
        separationCount++;
      }
      if(d > 0 && d < settings.neighborDistance * settings.neighborDistance)
      {
        velocity += animal.Velocity;
        location += animal.Location;
        alignCount++;
      }
    }

    if(separationCount > 0)
    {
      // The separation vector is averaged, then turned into a steering force: desired velocity at
      // maxSpeed minus the current velocity, capped at maxForce. When nothing is close, it stays
      // zero.
      separation /= separationCount;
    }
    if(separation.sqrMagnitude > 0)
    {
      separation = separation.normalized;
      separation *= settings.maxSpeed;
      separation -= Velocity;
      separation = Vector3.ClampMagnitude(separation, settings.maxForce);
    }

    // Alignment and cohesion use the same neighbour set, those within neighborDistance. When there
    // are no neighbours, both stay zero.
    Vector3 alignment = Vector3.zero;
    if(alignCount > 0)
    {
      velocity /= alignCount;
      velocity = velocity.normalized;
      velocity *= settings.maxSpeed;
      Vector3 steer = velocity - Velocity;
      steer = Vector3.ClampMagnitude(steer, settings.maxForce);
      alignment = steer;
    }
    
    Vector3 cohesion = Vector3.zero;
    if(alignCount > 0)
    {
      location /= alignCount;
      cohesion = Seek(location);
    }

    Vector3 playerDistanceForce = Vector3.zero;
    if(settings.avoidPlayer)
    {
      float playerDistance = (Location - player.position).sqrMagnitude;
      // The 1,000,000 limit on the squared distance ignores a player more than 1000 units away,
      // whatever desiredDistanceFromPlayer is.
      if(playerDistance > 0 && playerDistance < 1000000 && playerDistance < settings.desiredDistanceFromPlayer * settings.desiredDistanceFromPlayer)
      {
        playerDistance = (Location - player.position).magnitude;
        Vector3 v = (Location - player.position);
        v = v.normalized;
        // The push away from the player is a unit vector divided by the plain distance. Unlike the
        // other forces, it is not capped by maxForce.
        v /= playerDistance;
        playerDistanceForce += v;
      }
    }

    // These are fixed weights. Player avoidance at 20 outweighs the flocking terms, each of which
    // is capped near maxForce.
    separation *= 1.5f;
    alignment *= 1.0f;
    cohesion *= 1.0f;
    playerDistanceForce *= 20.0f;

    ApplyForce(separation);
    ApplyForce(alignment);
    ApplyForce(cohesion);
    ApplyForce(playerDistanceForce);
  }

  private void ApplyForce(Vector3 force)
  {
    Acceleration += force;
  }

  private void EnforceBounds()
  {
    // The bound is measured from the parent transform, which is the flock object. The offset
    // points from this animal toward that centre.
    Vector3 center = gameObject.transform.parent.position;
    Vector3 offset = center - gameObject.transform.position;
    float offsetMag2 = offset.sqrMagnitude;
    float value = settings.boundRadius - settings.boundActiveRegionDepth;
    
    // The pull starts at boundRadius minus boundActiveRegionDepth and grows linearly across the
    // region. With radius 200 and depth 20, an animal 190 away gets (190-180)/20 = 0.5 of
    // boundRepulsionForce times deltaTime.
    if(offsetMag2 >= (value * value))
    {
      float offsetMag = offset.magnitude;
      Acceleration += offset.normalized * settings.boundRepulsionForce * Time.deltaTime * (offsetMag - value) / settings.boundActiveRegionDepth;
    }
  }

  private void ApplyFlockAcceleration()
  {
    Velocity += Acceleration;

    Quaternion rot = Quaternion.FromToRotation(gameObject.transform.up, Location.normalized);
    // Re-rotating from the current up to the radial direction keeps the velocity tangent to the
    // planet as the animal moves around it.
    Velocity = rot * Velocity;

    // Capping the velocity at maxSpeed times deltaTime turns it into a displacement per frame,
    // which is added straight to Location.
    Velocity = Vector3.ClampMagnitude(Velocity, settings.maxSpeed * Time.deltaTime);
    Location += Velocity;

    // The acceleration is cleared after use. The next frame starts from zero, or from the replayed
    // snapshot.
    Acceleration *= 0.0f;

    gameObject.transform.position = Location;

    Vector3 diff = Location - lastLocation;
    // LookRotation needs a non-zero direction, so the orientation is kept when the animal did not
    // move. Otherwise the model faces against its motion, with up pointing radially.
    if(diff.sqrMagnitude != 0.0f)
      gameObject.transform.rotation = Quaternion.LookRotation(-diff.normalized, Location.normalized);

    lastLocation = Location;
  }

  private void EnforceHeight()
  {
    // With no shared properties, the planet radius is taken as 0 and the heights are measured from
    // the origin itself.
    float earthSize = 0.0f;
    if(sharedProperties != null)
      earthSize = sharedProperties.EarthSize;

    float distFromCenter2 = gameObject.transform.position.sqrMagnitude;
    float minHeight = earthSize + settings.minHeight;
    float maxHeight = earthSize + settings.maxHeight;
    
    if(distFromCenter2 < (minHeight * minHeight))
    {
      Vector3 vector = gameObject.transform.position.normalized;
      // The depth is how far below the shell the animal sits, and it is moved radially out by
      // exactly that much. With earthSize 1000 and minHeight 150, a position 1100 from the origin
      // moves out to 1150.
      float depth = settings.minHeight - (gameObject.transform.position.magnitude - earthSize);
      gameObject.transform.position += vector * depth;
    }
    else if(distFromCenter2 > (maxHeight * maxHeight))
    {
      Vector3 vector = -gameObject.transform.position.normalized;
      float depth = gameObject.transform.position.magnitude - earthSize - settings.maxHeight;
      gameObject.transform.position += vector * depth;
    }
  }
}
