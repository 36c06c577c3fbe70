/*
 * Turns raw per-frame input values into state objects that report edges such as pressed or
 * released this frame. SimpleInputState owns one object per control and forwards that frame's raw
 * values to each of them on every NextFrame call. Each "this frame" flag compares only against the
 * previous call and holds until the next one. Callers can set Enabled at any time, and the change
 * shows up at the following NextFrame. Consumers read the controls through the IButtonInput and
 * IVector2Input interfaces.
 */
using System.Collections.Generic;
using UnityEngine;

public class SimpleButtonInput : IVisibleInput, IButtonInput
{
    bool enabled = true;
    bool show = true;
    bool enabledChangedThisFrame = false;
    /// <summary>
    /// previousEnabled starts false while enabled starts true, so the first NextFrame reports
    /// EnabledChangedThisFrame as true even if Enabled was never set.
    /// </summary>
    bool previousEnabled = false;

    bool pressed = false;
    /// <summary>
    /// Set only by NextFrame; WasPressedThisFrame and WasReleasedThisFrame combine it with pressed,
    /// so each holds for just the one call after the transition.
    /// </summary>
    bool changed = false;

    #region Constructors
    public SimpleButtonInput()
    {
    }
    #endregion

    #region Interface for IInputVisibilityState

    public bool Enabled { get { return enabled; } set { enabled = value; } }
    public bool EnabledChangedThisFrame { get { return enabledChangedThisFrame; } }
    public bool Show { get { return show; } set { show = value; } }

    #endregion

    #region Interface for IButtonState

    public bool IsPressed { get { return pressed; } }
    public bool IsNotPressed { get { return !pressed; } }
    public bool WasPressedThisFrame { get { return changed && pressed; } }
    public bool WasReleasedThisFrame { get { return changed && !pressed; } }

    #endregion

    #region Interface for ISimpleInputState
    public void NextFrame(bool pressed)
    {
        // Example: pressed is false and NextFrame(true) sets changed, so WasPressedThisFrame is
        // true; another NextFrame(true) clears changed again.
        changed = (this.pressed == pressed) ? false : true;
        this.pressed = pressed;

        // Only the value at this call is compared with the value at the last call, so toggling
        // several times between calls and ending where it began reports no change.
        if( previousEnabled != enabled ) 
		{
			enabledChangedThisFrame = true;
		} 
		else 
		{
			enabledChangedThisFrame = false;	
		}
		previousEnabled = enabled;
    }

    #endregion
}

public class SimpleVector2Input : IVisibleInput, IVector2Input
{
    #region Fields
    bool enabled = true;
    bool show = true;
    bool enabledChangedThisFrame = false;
    bool previousEnabled = false;

    bool interacting = false;
    bool interactingChanged = false;

    Vector2 value = Vector2.zero;
    bool isZero = true;
    bool zeroChanged = false;
    float valueMagnitude = 0f;

    Vector2 delta = Vector2.zero;
    float deltaMagnitude = 0;

    Vector2 velocity = Vector2.zero;

    float velocityMagnitude = 0;
    /// <summary>
    /// Readings with a magnitude below this count as zero and are snapped to exactly zero in
    /// NextFrame.
    /// </summary>
    float zeroThreshold = 0.0001f;
    #endregion

    #region Constructors
    public SimpleVector2Input()
    {
    }
    #endregion

    #region Interface for IInputInteractionState

    public bool IsUserInteracting { get { return interacting; } }
    public bool IsUserNotInteracting { get { return !interacting; } }
    public bool UserStartedInteractingThisFrame { get { return interactingChanged && interacting; } }
    public bool UserStoppedInteractingThisFrame { get { return interactingChanged && !interacting; } }

    #endregion

    #region Interface for IVector2InputState

    public bool IsZero { get { return isZero; } }
    public bool BecameZeroThisFrame { get { return zeroChanged && isZero; } }
    public bool BecameNonZeroThisFrame { get { return zeroChanged && !isZero; } }

    public Vector2 Value { get { return value; } }
    public Vector2 Delta { get { return delta; } }
    public Vector2 Velocity { get { return velocity; } }

    public float ValueMagnitude { get { return valueMagnitude; } }
    public float DeltaMagnitude { get { return deltaMagnitude; } }
    public float VelocityMagnitude { get { return velocityMagnitude; } }

    #endregion

    #region Interface for IInputVisibilityState

    public bool Enabled { get { return enabled; } set { enabled = value; } }
    public bool EnabledChangedThisFrame { get { return enabledChangedThisFrame; } }
    public bool Show { get { return show; } set { show = value; } }

    #endregion

    #region Interface for ISimpleInputState
    public void NextFrame(float timeDelta, bool interacting, Vector2 value)
    {
        // Determine changes in input
        interactingChanged = (this.interacting == interacting) ? false : true;
        this.interacting = interacting;

        valueMagnitude = value.magnitude;
        bool thisIsZero = valueMagnitude < zeroThreshold;
        zeroChanged = (thisIsZero == isZero) ? false : true;
        isZero = thisIsZero;
        // Snapping happens before delta is taken, so a move from (0.5,0) to (0.00005,0) gives
        // delta (-0.5,0) and leaves Value at exactly zero.
        if( isZero ) 
        {
            // clean up value
            value.Set( 0f, 0f );
            valueMagnitude = 0;
        }

        delta = (value - this.value);
        // Example: delta (0.2,0) over timeDelta 0.02 gives velocity (10,0).
        velocity = delta / timeDelta;
        this.value = value;

        deltaMagnitude = delta.magnitude;
        velocityMagnitude = velocity.magnitude;

        if( previousEnabled != enabled ) 
		{
			enabledChangedThisFrame = true;
		} 
		else 
		{
			enabledChangedThisFrame = false;	
		}
		previousEnabled = enabled;
    }

    #endregion
}

public class SimpleInputState : IInputState
{
    #region Fields
    float timeDelta;

    ActionButtonIcon actionButtonIcon;
    SimpleButtonInput actionButtonInput = new SimpleButtonInput();
    SimpleButtonInput backButtonInput = new SimpleButtonInput();
    SimpleButtonInput secondaryActionButtonInput = new SimpleButtonInput();
    SimpleVector2Input dpadInput = new SimpleVector2Input();

    SimpleVector2Input backgroundDrag = new SimpleVector2Input();

    List<IVisibleInput> inputs = new List<IVisibleInput>();

    Vector3 accelerometer = Vector3.zero;
    Vector3 accelerometerDelta = Vector3.zero;
    Vector3 accelerometerVelocity = Vector3.zero;
    #endregion

    #region Constructors
    public SimpleInputState()
    {
        // Only these three go into inputs, so the lock queries ignore the secondary action button
        // and the background drag.
        inputs.Add( actionButtonInput );
        inputs.Add( backButtonInput );
        inputs.Add( dpadInput );
    }
    #endregion

    #region Interface for IInputVisibilityState

    /// <summary>
    /// Returns false at the first enabled input in the list, and true only when every listed input
    /// is disabled; a mix of states makes both lock queries false.
    /// </summary>
    public bool AllInputsLocked
    {
        get
        {
            for( int i = 0; i < inputs.Count; i++ )
            {
                if( inputs[i].Enabled )
                {
                    return false;
                }
            }
            return true;
        }
    }

    public bool AllInputsUnlocked
    {
        get
        {
            for( int i = 0; i < inputs.Count; i++ )
            {
                if( !inputs[i].Enabled )
                {
                    return false;
                }
            }
            return true;
        }
    }

    #endregion

    #region Interface for IInputState

    public IButtonInput ActionButtonInput { get { return actionButtonInput; } }
    public IButtonInput BackButtonInput { get { return backButtonInput; } }
    public IButtonInput SecondaryActionButtonInput { get { return secondaryActionButtonInput; } }
    public IVector2Input DPadInput { get { return dpadInput; } }
    public IVector2Input BackgroundDrag { get { return backgroundDrag; } }
    
    public Vector3 Accelerometer { get { return accelerometer; } }
    public Vector3 AccelerometerDelta { get { return accelerometerDelta; } }
    public Vector3 AccelerometerVelocity { get { return accelerometerVelocity; } }
    public ActionButtonIcon ActionButtonIcon 
    { 
        get { return actionButtonIcon; }
        set{ actionButtonIcon = value; }
    }

    #endregion

    #region Interface for ISimpleInputState

    /// <param name="timeDelta">0 means start over. Calls that preceed a NextFrame call should use 0, values > 0 will have unpredictable results.</param>
    public void Reset(float timeDelta = 0)
    {
        // Clears only the accelerometer history, so the next NextFrame measures its delta from
        // zero; button and vector states are left as they were.
        this.timeDelta = timeDelta;
        accelerometer = Vector3.zero;
        accelerometerDelta = Vector3.zero;
        accelerometerVelocity = Vector3.zero;
    }

    public void NextFrame(float timeDelta, 
		bool actionDown, bool backDown, bool secondaryActionDown,
		bool dpadDown, Vector2 dpad, 
		bool backgroundDragging, Vector2 backgroundDragDelta,
        Vector3 accelerometer, float deadZone = 0.001f)
    {
        // The stored time step is shared by both vector inputs and the accelerometer velocity, so
        // all of them use the same frame time.
        this.timeDelta = timeDelta;     
           
        actionButtonInput.NextFrame( actionDown );
        backButtonInput.NextFrame( backDown );
        secondaryActionButtonInput.NextFrame( secondaryActionDown );

        dpadInput.NextFrame( this.timeDelta, dpadDown, dpad );
        // The drag delta goes in as the value, so this input's Delta is the change between
        // successive drag deltas.
        backgroundDrag.NextFrame( this.timeDelta, backgroundDragging, backgroundDragDelta );

        // Example: the previous reading (0,0,1) and the new reading (0,0.1,1) over timeDelta 0.05
        // give delta (0,0.1,0) and velocity (0,2,0).
        accelerometerDelta = (accelerometer - this.accelerometer);
        accelerometerVelocity = AccelerometerDelta / this.timeDelta;
        this.accelerometer = accelerometer;
    }

    #endregion
}
