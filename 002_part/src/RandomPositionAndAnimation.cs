/*
 * Repeatedly places one randomly chosen animal from objects on the globe ahead of this transform,
 * plays its trigger animation, then hides it again, using a three-state machine run from Update.
 * Start caches each object's Animator and a state hash, and builds the yaw angles a placement may
 * use. The map is sampled by direction from the globe centre, and a red channel above 0.1 counts
 * as land, both for this object and for each candidate spot.
 */
using UnityEngine;

public class RandomPositionAndAnimation : MonoBehaviour {

 private enum States{start, wait, animating};
private States state = States.start;
 public SharedProperties sharedProperties;
 public Texture2D map;
 public GameObject[] objects;

 public string[] triggerName;
 public float[] minDistance;
 Animator[] animatorToTrigger;
 int[] triggerNameHash;
 public float fieldOfView = 180;
 public float fieldOfViewStep = 10;
 float[] fieldOfViewAngles;
 public float minRepeatTime = 1f;
 public float maxRepeatTime = 5f;
 public int maxAttemptsPerFrame = 5;
 float timeout;
 int animalIndex;
 public float[] FieldOfViewAngles
 {
  get { return fieldOfViewAngles; }
  set { fieldOfViewAngles = value; }
 }
 void Start () {

  animatorToTrigger = new  Animator[objects.Length];
  triggerNameHash = new int[triggerName.Length];
  for (int i = 0; i < objects.Length; i ++)
  {
   animatorToTrigger[i] = objects[i].GetComponent<Animator>();
   // The hash names a layer 0 state whose name equals the trigger name; the animating state
   // compares the current state against it.
   triggerNameHash[i] = Animator.StringToHash("Base Layer." + triggerName[i]);
  }
  // With fieldOfView 180 and step 10 this holds 18 angles: -90, -80, and so on up to 80.
  FieldOfViewAngles = new float[(int)(fieldOfView / fieldOfViewStep)];

  float angle = -fieldOfView / 2f;

  for ( int i = 0; i < FieldOfViewAngles.Length; i ++){
   FieldOfViewAngles[i] = angle;
   angle += fieldOfViewStep;
  }
 }
 
 
 void Update(){

  switch (state){
  case States.start:
   Color mapColor = Utils.GlobeSurfaceSample(map, transform.position.normalized);
   // we want to be over land (not ocean)
   if (mapColor.r > .1f)
   { 
    // The wait before the next placement is a random time between minRepeatTime and maxRepeatTime
    // seconds.
    float timer = Random.Range(minRepeatTime, maxRepeatTime);
    timeout = Time.time + timer;
    state = States.wait;
   }
  break;
  case States.wait:
   if(Time.time >= timeout){
    //pick one of the animals randomly
     animalIndex = (int)(animatorToTrigger.Length*Random.value);
    bool found = false;
    Vector3 newFlockPosition = Vector3.zero;
    Vector3 tempFlockPosition;
    
    // The inclusive bound allows up to maxAttemptsPerFrame + 1 tries this frame; if no try lands
    // on land, the cycle goes back to start.
    for(int i = 0; i <= maxAttemptsPerFrame; i ++)
    {
     float randomAngle = FieldOfViewAngles[(int)(FieldOfViewAngles.Length*Random.value)];
     Vector3 direction = transform.forward;
     // The distance from this object is the animal's minDistance plus 0 to 50 units, turned by the
     // chosen angle about this object's up axis.
     float radius = minDistance[animalIndex] + 50 * Random.value;
     direction *= radius;
          
     direction = Quaternion.AngleAxis(randomAngle, transform.up) * direction;
     // shift direction so it is approximately over the ground surface (down only)    
     Vector3 below = -transform.up * 20;
     tempFlockPosition = transform.position + direction + below;
     Color flockColor = Utils.GlobeSurfaceSample(map, tempFlockPosition.normalized);
     if (flockColor.r > .1f)
     {
      // store temp pos as good position
      newFlockPosition = tempFlockPosition;
      found = true;
      break; // exit
     }
    }
    if(found)
    {
     objects[animalIndex].transform.rotation = Utils.LookRotationUpPriority(transform.forward, transform.up);
     // Normalizing and scaling by EarthSize puts the animal on the sphere's surface, in the
     // direction of the spot that was found.
     objects[animalIndex].transform.position = newFlockPosition.normalized * sharedProperties.EarthSize;
     Collider collider =  objects[animalIndex].GetComponentInChildren<Collider>();
     
     if(collider != null)
     {
      collider.enabled = true;
     }
     animatorToTrigger[animalIndex].SetTrigger(triggerName[animalIndex]);
     state = States.animating;
    }
    else
    {
     state = States.start;
     }
   }
  break;
  case States.animating:

   // Waits until layer 0 has left the triggered state and is not blending, then sinks the animal
   // 50 units below the surface and disables its collider, so the cycle can begin again.
   if(animatorToTrigger[animalIndex].GetCurrentAnimatorStateInfo(0).fullPathHash != triggerNameHash[animalIndex])
   {
    if(!animatorToTrigger[animalIndex].IsInTransition(0))
    {
     objects[animalIndex].transform.position = objects[animalIndex].transform.position.normalized * (sharedProperties.EarthSize - 50f);

     Collider collider =  objects[animalIndex].GetComponentInChildren<Collider>();

     if(collider != null)
     {
      collider.enabled = false;
     }
     state = States.start;
     }

    }

   // wait until it is done and back to generic state
   // remove object from the world
   break;
  }
 }

}
