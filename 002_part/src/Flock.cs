/*
 * Spawns a flock of animated models as children of this object and moves them as Animal instances.
 * Every instance holds a reference to the same AnimalSettings object. Simulation runs only while a
 * Player-tagged collider is inside this trigger, or while a balloon ride is in progress. A timed
 * heuristic changes boundActiveRegionDepth in the shared settings. Because every animal reads that
 * same object, each one's bound pull then starts farther in.
 */
using UnityEngine;


[RequireComponent(typeof(Collider))]
public class Flock : MonoBehaviour
{
  [SerializeField]
  public SharedProperties sharedProperties = null;
  //Related to bounding within a spherical region
  [System.Serializable]
  public class AnimalSettings
  {
    /// <summary>
    /// These are tuning values for each animal. Forces and speeds are applied per update, and
    /// heights are measured above the planet surface.
    /// </summary>
    public bool avoidPlayer = false; 
    public float maxSpeed = 100f; 
    public float maxForce = 0.03f; 
    public float desiredSeparation = 25.0f; 
    public float neighborDistance = 50.0f; 
    public float boundRadius = 200.0f;
    public float boundActiveRegionDepth = 20.0f;
    public float boundRepulsionForce = 1000.0f;
    public bool boundAvoidCircularMotionHeuristic = true;
    public float boundAvoidCircularMotionHeuristicMinTime = 7.5f;
    public float boundAvoidCircularMotionHeuristicMaxTime = 10.0f;
    public float minHeight = 150.0f;
    public float maxHeight = 200.0f;
    public float desiredDistanceFromPlayer = 50.0f; 
    public float updateEverySec = 0.01f;
  }

 
  public                    GameObject[]                   animalPrefabs         = null; 
  public                    int                            nAnimals              = 10; 
  public                    AnimalSettings                 animalSettings        = new AnimalSettings(); 
           /// <summary>
           /// onBalloon follows the balloon ride events and isOn follows the player trigger. Either
           /// one being set enables simulation.
           /// </summary>
           private          bool                           onBalloon             = false;
           private          bool                           isOn                  = false;
           /// <summary>
           /// These fields hold the state of the circular heuristic: whether a run is active, the
           /// region depth to restore when it ends, and the start and end times.
           /// </summary>
           private          bool                           circularHeuristicActive = false;
           private          float                          circularHeuristicPreviousRegionDepth = 0.0f;
           private          float                          circularHeuristicNextStartTime = 0.0f;
           private          float                          circularHeuristicNextEndTime = 0.0f;
           private          Animal                         []birds; 
           

  //flying around balloon
  void OnEnable()
  {
    // Subscribing in OnEnable and unsubscribing in OnDisable keeps a disabled flock from holding
    // event handlers.
    CustomEvents.BalloonRideBegin += CustomEvents_BalloonRideBegin;
    CustomEvents.BalloonRideEnd += CustomEvents_BalloonRideEnd;
  }

  void OnDisable()
  {
    CustomEvents.BalloonRideBegin -= CustomEvents_BalloonRideBegin;
    CustomEvents.BalloonRideEnd -= CustomEvents_BalloonRideEnd;
  }

  void CustomEvents_BalloonRideEnd(IBalloonRideContext details)
  {
    onBalloon = false;
  }

  void CustomEvents_BalloonRideBegin(IBalloonRideContext details)
  {
    onBalloon = true;
  }

  void Start()
  {    
    //Since flock mesh is parented to this controller, approximate location of flock is center
    Vector3 center = transform.position;

    //Allocate birds
    birds = new Animal[nAnimals];

    //Create random looking direction and generate random position around circle
    //then face random position
    //Assign child as parent
    //Set Animator to start from random point
    
    //Circular heuristic to occassionally bring flock to be closer as it goes around
    circularHeuristicNextStartTime = Time.time + Random.Range(animalSettings.boundAvoidCircularMotionHeuristicMinTime, animalSettings.boundAvoidCircularMotionHeuristicMaxTime);
    
    // animalPrefabs must be non-empty. The integer Random.Range excludes its upper bound, so any
    // prefab can be picked. Each prefab needs an Animator.
    for(int i=0; i<nAnimals; i++)
    {
      float randAngle = Random.value * 2 * Mathf.PI;
      // Spawn points are scattered in the horizontal plane, up to 10 units from the flock centre.
      Vector3 randPosition = center + new Vector3(Mathf.Cos(randAngle), 0.0f, Mathf.Sin(randAngle)) * Random.value * 10.0f;
      GameObject animalPrefabInstantiate = animalPrefabs[Random.Range(0, animalPrefabs.Length)];
      GameObject animalModel = (GameObject)GameObject.Instantiate(animalPrefabInstantiate, randPosition, Quaternion.identity);
      animalModel.transform.SetParent(transform);
      // Each animal receives the same animalSettings instance, so changes made here at runtime
      // reach every animal.
      birds[i] = new Animal(animalModel, randPosition, animalSettings, sharedProperties);
      
      // A random CycleOffset gives each model's animation a different phase.
      animalModel.GetComponent<Animator>().SetFloat("CycleOffset", Random.value);
    }
  }

  void Update()
  {
    // Skipping the update freezes the animals in place until the player enters the trigger or a
    // balloon ride begins.
    if(!isOn && !onBalloon)
      return;

    if(animalSettings.boundAvoidCircularMotionHeuristic)
    {      
      if(!circularHeuristicActive && Time.time >= circularHeuristicNextStartTime)
      {
        //Start new circular heuristic run
        circularHeuristicPreviousRegionDepth = animalSettings.boundActiveRegionDepth;
        // Each run lasts a random 1.5 to 3 seconds.
        circularHeuristicNextEndTime = Time.time + Random.Range(1.5f, 3.0f);
        circularHeuristicActive = true;
      }
      else if(circularHeuristicActive && Time.time >= circularHeuristicNextEndTime)
      {
        //End circular heuristic run and schedule the next run
        animalSettings.boundActiveRegionDepth = circularHeuristicPreviousRegionDepth;
        // The next run is scheduled a random time between the configured minimum and maximum after
        // this one ends.
        circularHeuristicNextStartTime = Time.time + Random.Range(
            animalSettings.boundAvoidCircularMotionHeuristicMinTime, animalSettings.boundAvoidCircularMotionHeuristicMaxTime);
        circularHeuristicActive = false; 
      }
      else if(circularHeuristicActive)
      {
        //Stay within circular heuristic run
        animalSettings.boundActiveRegionDepth = Mathf.Lerp(
          circularHeuristicPreviousRegionDepth, 
          animalSettings.boundRadius/2.0f, 
          (Time.time-circularHeuristicNextStartTime) / (circularHeuristicNextEndTime-circularHeuristicNextStartTime));
      }
    }

    // Animals update one after another in place, so later animals read positions that earlier ones
    // already moved this frame.
    for(int i=0; i<birds.Length; i++)
      birds[i].Update(birds);
  }

  void OnTriggerEnter(Collider other)
  {

    // The trigger callbacks fire only for objects tagged Player, which gates the simulation
    // through isOn.
    if(other.gameObject.CompareTag("Player"))
    {
      isOn = true;
    }
  }

  void OnTriggerExit(Collider other)
  {
    if(other.gameObject.CompareTag("Player"))
    {
      isOn = false;
    }
  }
}
