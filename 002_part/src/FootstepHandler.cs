/*
 * Plays a left or right run or walk clip in response to PlayerFootstep events. An event plays only
 * when the current vertical D-pad input matches its gait.
 */
using UnityEngine;

public class FootstepHandler : MonoBehaviour {

  public AudioSource audioSource = null;
  public AudioClip runLeftFootSfx;
  public AudioClip runRightFootSfx;
  public AudioClip walkLeftFootSfx;
  public AudioClip walkRightFootSfx;

  void Start () {
    
    if(audioSource == null)
      audioSource = GetComponent<AudioSource>();
  }

  void OnEnable()
  {
    CustomEvents.PlayerFootstep += HandleFootstep;
  }

  void OnDisable()
  {
    CustomEvents.PlayerFootstep -= HandleFootstep;
  }

  private void HandleFootstep(string footstepType)
  {
    float yInput = Mathf.Abs(GlobalInterfaces.Instance.CharacterUpdateContext.InputState.DPadInput.Value.y);
    bool play = false;
    // Matching is case-insensitive and based on substrings. Any type without "run" counts as
    // walking, and any type without "left" counts as the right foot.
    footstepType = footstepType.ToLower();

    bool running = footstepType.Contains("run");
    bool left = footstepType.Contains("left");

    // Run steps need more than 0.4 vertical input and walk steps need less, so an input of exactly
    // 0.4 plays neither.
    if(running)
    {
      if(yInput > 0.4f)
        play = true;
    }
    else //walking
    {
      if(yInput < 0.4f)
        play = true;
    } 

    if(play)
    {
      // The pitch is reset to 1 before each step.
      audioSource.pitch = 1.0f;
      if(left)
      {
        if(running)
          audioSource.clip = runLeftFootSfx;
        else
          audioSource.clip = walkLeftFootSfx;
      }
      else
      {
        if(running)
          audioSource.clip = runRightFootSfx;
        else
          audioSource.clip = walkRightFootSfx;
      }

      audioSource.Play();
    }
  }
  
}
