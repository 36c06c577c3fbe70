/*
 * Plays an audio clip at fixed normalized points in named Animator states on layer 0. Each point
 * fires once per loop of the animation. The flags are reset when the wrapped normalized time goes
 * backwards.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class FootStepsTrigger : MonoBehaviour
{
  public class AnimationTrigger
  {
    public string AnimationName;
    /// <summary>
    /// TriggerPoints and Triggered are parallel lists. Each point is a normalized time in [0,1),
    /// and its flag records whether it has fired in the current loop.
    /// </summary>
    public List<float> TriggerPoints;
    public List<bool> Triggered;
    public float lastNormalizedTime;

    public void ResetState()
    {
      lastNormalizedTime = 0;
      for(int j=0; j < Triggered.Count; j++)
        Triggered[j] = false;
    }
  }

  public AudioSource audioSource;

  AnimationTrigger[] animTriggers = new AnimationTrigger[] {
    new AnimationTrigger() {AnimationName="Walk", TriggerPoints = new List<float>(){0.001f, 0.53f}, Triggered = new List<bool>(){false, false}},
    new AnimationTrigger() {AnimationName="Land Moving", TriggerPoints = new List<float>(){0.21f, 0.8f}, Triggered = new List<bool>(){false, false}},
  };

  Animator animator;

  // Use this for initialization
  void Start ()
  {
    animator = GetComponent<Animator>();
  }

  private void HandleTriggerPoint(AnimationTrigger trigger, int triggerPoint)
  {
      // The trigger and point arguments are not used, so every point plays the same source.
      audioSource.Play ();
  }

  // Update is called once per frame
  void Update ()
  {
    var animInfo = animator.GetCurrentAnimatorStateInfo (0);

    for(int i=0; i < animTriggers.Length; i++)
    {
      AnimationTrigger trigger = animTriggers[i];
      if(animInfo.IsName(trigger.AnimationName))
      {
        float curNormalizedTime = animInfo.normalizedTime;
        // Wrapping the time keeps it in [0,1) on looping states, whose normalizedTime keeps
        // growing past 1.
        curNormalizedTime %= 1.0f;

        //If the animation looped, reset state
        if(curNormalizedTime < trigger.lastNormalizedTime)
        {
          trigger.ResetState();
        }

        //Handle triggering events
        for(int j=0; j < trigger.TriggerPoints.Count; j++)
        {
          float triggerPoint = trigger.TriggerPoints[j];
          bool triggered = trigger.Triggered[j];
        
          // Walk fires at 0.001 and 0.53, so both steps sound once per cycle even when a frame
          // skips past the exact time.
          if(!triggered && curNormalizedTime >= triggerPoint)
          {
            trigger.Triggered[j] = true;
            HandleTriggerPoint(trigger, j);
          }
        }

        // lastNormalizedTime is only updated while its state is playing, so the loop test compares
        // against the last time that state was seen.
        trigger.lastNormalizedTime = curNormalizedTime;
      }
    }
  }
}
