/*
 * Acts as a global, static publish-subscribe hub. Each event is a static event field that any
 * class can add handlers to or remove them from. A matching static Fire method raises it, because
 * the C# event keyword lets only CustomEvents itself invoke the delegate, so every other class
 * must go through the Fire method. Every Fire method checks the event for null first, so raising
 * an event that has no subscribers does nothing instead of throwing. Handlers run synchronously on
 * the caller's thread, in the order they were added, before the Fire method returns. Some Fire
 * methods also write a Debug.Log line, but only when Debug.isDebugBuild is true.
 */
using UnityEngine;
using System;
using Networking.Data.Structures;


/// <summary>
/// this class holds all our custom events
/// should contain majority of all events executed while game is running
/// </summary>
public class CustomEvents
{
	#region targeting
	/// <summary>
	/// Handlers of LockOn receive source and lockTarget exactly as the caller passed them, so a
	/// null source reaches every handler as null.
	/// </summary>
	public delegate void LockOnDelegate( GameObject source, LockTarget lockTarget );
	/// <summary>
	/// Being static, this handler list outlives any single object or scene: a handler added with +=
	/// keeps being called, and keeps its target object reachable, until it is removed with -=.
	/// </summary>
	public static event LockOnDelegate LockOn;
	public static void FireLockOn( GameObject source, LockTarget lockTarget )
	{
		// With no handlers attached the event field is null, and invoking it directly would throw
		// a NullReferenceException; every Fire method in this class repeats this guard.
		if (LockOn != null)
		{
			// Handlers are called one after another; if one throws, the remaining handlers are
			// skipped and the exception propagates out of FireLockOn to its caller.
			LockOn( source, lockTarget );
		}
	}

	/// <summary>
	/// Same parameters as LockOnDelegate but a distinct delegate type, so one method can subscribe
	/// to both events, yet an existing LockOnDelegate instance cannot be added to LockOnComplete.
	/// </summary>
	public delegate void LockOnCompleteDelegate( GameObject source, LockTarget lockTarget );
	public static event LockOnCompleteDelegate LockOnComplete;
	public static void FireLockOnComplete( GameObject source, LockTarget lockTarget )
	{
		if( LockOnComplete != null )
		{
			LockOnComplete( source, lockTarget );
		}
	}

	/// <summary>
	/// Begin, Close and End share source and target; only the Close event adds a distance.
	/// </summary>
	public delegate void TargetedJumpBeginDelegate( GameObject source, JumpTarget target );
	public static event TargetedJumpBeginDelegate TargetedJumpBegin;
	public static void FireTargetedJumpBegin( GameObject source, JumpTarget target )
	{
		if( TargetedJumpBegin != null )
		{
			TargetedJumpBegin( source, target );
		}
	}

	public delegate void TargetedJumpCloseDelegate( GameObject source, JumpTarget target, float distance );
	public static event TargetedJumpCloseDelegate TargetedJumpClose;
	/// <summary>
	/// distance is forwarded unchanged; no range is checked here, so a negative or NaN value
	/// reaches handlers as is.
	/// </summary>
	public static void FireTargetedJumpClose( GameObject source, JumpTarget target, float distance )
	{
		if( TargetedJumpClose != null )
		{
			TargetedJumpClose( source, target, distance );
		}
	}

	public delegate void TargetedJumpEndDelegate( GameObject source, JumpTarget target );
	public static event TargetedJumpEndDelegate TargetedJumpEnd;
	public static void FireTargetedJumpEnd( GameObject source, JumpTarget target )
	{
		if( TargetedJumpEnd != null )
		{
			TargetedJumpEnd( source, target );
		}
	}

	/// <summary>
	/// Carries a single bool; the class keeps no previous value, so firing the same value twice
	/// notifies handlers twice.
	/// </summary>
	public delegate void CanTakeOverActionButtonChangedDelegate( bool canTakeOverActionButton );
	public static event CanTakeOverActionButtonChangedDelegate CanTakeOverActionButtonChanged;
	public static void FireCanTakeOverActionButtonChanged( bool canTakeOverActionButton )
	{
		if( CanTakeOverActionButtonChanged != null )
		{
			CanTakeOverActionButtonChanged( canTakeOverActionButton );
		}
	}
	#endregion

#region Level State Events
	/// <summary>
	/// The defaults declared on this delegate matter only to code that invokes the delegate without
	/// the last two arguments; FireLevelLoadRequest always passes all four.
	/// </summary>
	public delegate void LevelLoadRequestDelegate( string level, bool pushOnStack, bool skipFade = false, float fadeStart = 0f );
	public static event LevelLoadRequestDelegate LevelLoadRequest;
	/// <summary>
	/// Example: FireLevelLoadRequest("A", true) reaches handlers as ("A", true, false, 0f), because
	/// the Fire method's own defaults fill in skipFade and fadeStart.
	/// </summary>
	public static void FireLevelLoadRequest( string level, bool pushOnStack, bool skipFade = false, float fadeStart = 0f )
	{
		// The message is built only inside the debug-build check, so release builds skip the
		// string concatenation; fadeStart is not included in the logged text.
		if( Debug.isDebugBuild ) Debug.Log( "[Event] : LevelLoad Event, level: " + level + " pushOnStack:" + pushOnStack + " skipFade: " + skipFade );
		if (LevelLoadRequest != null)
		{
			LevelLoadRequest( level, pushOnStack, skipFade, fadeStart );
		}
	}

	/// <summary>
	/// LevelDelegate is shared by LevelLoadTransitionBegin and LevelLoadTransitionEnd, so a single
	/// method can handle both.
	/// </summary>
	public delegate void LevelDelegate( string level, bool pushOnStack );
	public static event LevelDelegate LevelLoadTransitionBegin;
	public static void FireLevelLoadTransitionBegin( string level, bool pushOnStack )
	{
		if (LevelLoadTransitionBegin != null)
		{
			LevelLoadTransitionBegin( level, pushOnStack );
		}
	}

	/// <summary>
	/// Raised independently of LevelLoadTransitionBegin; the class does not record whether a Begin
	/// came first, so pairing the two is left to callers.
	/// </summary>
	public static event LevelDelegate LevelLoadTransitionEnd;
	public static void FireLevelLoadTransitionEnd( string level, bool pushOnStack )
	{
		if (LevelLoadTransitionEnd != null)
		{
			LevelLoadTransitionEnd( level, pushOnStack );
		}
	}

	/// <summary>
	/// Shared by StoreLevelState, ApplyLevelState and OverrideStoreLevelState; if LevelState is a
	/// class, every handler receives the same object and sees changes made by handlers that ran
	/// before it.
	/// </summary>
	public delegate void LevelStateDelegate( LevelState level );

	/// <summary>
	/// Store and Apply are separate events; the class keeps no LevelState of its own, so anything
	/// stored lives only in whatever the handlers do with the argument.
	/// </summary>
	public static event LevelStateDelegate StoreLevelState;
	public static void FireStoreLevelState( LevelState levelState )
	{
		if( StoreLevelState != null )
		{
			StoreLevelState( levelState );
		}
	}

	public static event LevelStateDelegate ApplyLevelState;
	public static void FireApplyLevelState( LevelState levelState )
	{
		if( ApplyLevelState != null )
		{
			ApplyLevelState( levelState );
		}
	}

	public static event LevelStateDelegate OverrideStoreLevelState;
	public static void FireOverrideStoreLevelState( LevelState levelState )
	{
		// Of the three level-state events, only this one logs in debug builds, and it logs before
		// checking for handlers, so the line appears even when none are attached.
		if( Debug.isDebugBuild ) Debug.Log( "[Event] : OverrideStoreLevelState" );
		if( OverrideStoreLevelState != null )
		{
			OverrideStoreLevelState( levelState );
		}
	}
	
#endregion
#region Hang Glider Events


	/// <summary>
	/// Uses System.Action rather than a custom delegate type, so handlers take no arguments and any
	/// method matching Action can subscribe.
	/// </summary>
	public static event Action HangGliderBailout;
	public static void FireHangGliderBailout()
	{
		if( HangGliderBailout != null )
		{
			HangGliderBailout();
		}
	}

#endregion Hang Glider Events


#region BalloonRideEvents
	/// <summary>
	/// Ride events pass the IBalloonRideContext interface, so handlers see only the members that
	/// interface declares, whatever concrete type the caller supplies.
	/// </summary>
	public delegate void BalloonEvent( IBalloonRideContext details );

	/// <summary>
	/// Five ride events share this delegate; they are raised by separate Fire calls, and nothing
	/// here checks that they arrive in any particular sequence.
	/// </summary>
	public static event BalloonEvent BalloonRideBegin;
	public static void FireBalloonRideBegin( IBalloonRideContext details )
	{
		if( BalloonRideBegin != null )
		{
			BalloonRideBegin( details );
		}
	}
	
	public static event BalloonEvent BalloonRideGrabComplete;
	public static void FireBalloonRideGrabComplete( IBalloonRideContext details )
	{
		if (BalloonRideGrabComplete != null)
		{
			BalloonRideGrabComplete( details );
		}
	}
	
	public static event BalloonEvent BalloonRidePop;
	public static void FireBalloonRidePop( IBalloonRideContext details )
	{
		if (BalloonRidePop != null)
		{
			BalloonRidePop( details );
		}
	}
	
	public static event BalloonEvent BalloonRideTriggerLandAnimation;
	public static void FireBalloonRideTriggerLandAnimation( IBalloonRideContext details )
	{
		if (BalloonRideTriggerLandAnimation != null)
		{
			BalloonRideTriggerLandAnimation( details );
		}
	}
	
	public static event BalloonEvent BalloonRideEnd;
	public static void FireBalloonRideEnd( IBalloonRideContext details )
	{
		if (BalloonRideEnd != null)
		{
			BalloonRideEnd( details );
		}
	}
#endregion // BalloonRideEvents


#region Animal Events
	/// <summary>
	/// Both animal events pass the moving NPCMover itself, so one handler can serve StartedMoving
	/// and StoppedMoving and tell animals apart by the argument.
	/// </summary>
	public delegate void AnimalMovedEvent( NPCMover animal );

	public static event AnimalMovedEvent AnimalStartedMoving;
	public static void FireAnimalStartedMoving( NPCMover animal )
	{
		if( AnimalStartedMoving != null )
		{
			AnimalStartedMoving( animal );
		}
	}


	public static event AnimalMovedEvent AnimalStoppedMoving;
	public static void FireAnimalStoppedMoving( NPCMover animal )
	{
		if( AnimalStoppedMoving != null )
		{
			AnimalStoppedMoving( animal );
		}
	}
#endregion // Animal Events

#region Player Events

	/// <summary>
	/// The class stores no previous water state, so firing true twice in a row notifies handlers
	/// twice; ignoring repeats, if wanted, is up to callers or handlers.
	/// </summary>
	public delegate void PlayerWaterStateChangeDelegate( bool inWater );
	public static event PlayerWaterStateChangeDelegate PlayerWaterStateChange;
	public static void FirePlayerWaterStateChange( bool inWater )
	{
		if( PlayerWaterStateChange != null )
		{
			PlayerWaterStateChange( inWater );
		}
	}

	/// <summary>
	/// Same pattern as the water state event: one bool, forwarded as is, with no stored previous
	/// value.
	/// </summary>
	public delegate void PlayerMovingStateChangeDelegate( bool moving );
	public static event PlayerMovingStateChangeDelegate PlayerMovingStateChange;
	public static void FirePlayerMovingStateChange( bool moving )
	{
		if( PlayerMovingStateChange != null )
		{
			PlayerMovingStateChange( moving );
		}
	}
	
	/// <summary>
	/// Shared type for every hang glider, landing, jet pack, sled, umbrella, jump, skate,
	/// instrument and tent event down to PlayerExitTent; each carries only the GameObject passed by
	/// the caller.
	/// </summary>
	public delegate void PlayerAnimationEventDelegate( GameObject player );

	public static event PlayerAnimationEventDelegate PlayerHangGliderStartRunning;
	public static void FirePlayerHangGliderStartRunning( GameObject player )
	{
		if( PlayerHangGliderStartRunning != null )
		{
			PlayerHangGliderStartRunning( player );
		}
	}

	public static event PlayerAnimationEventDelegate PlayerHangGliderJump;
	public static void FirePlayerHangGliderJump( GameObject player )
	{
		if( PlayerHangGliderJump != null )
		{
			PlayerHangGliderJump( player );
		}
	}

	public static event PlayerAnimationEventDelegate PlayerHangGliderJumpDone;
	public static void FirePlayerHangGliderJumpDone( GameObject player )
	{
		if( PlayerHangGliderJumpDone != null )
		{
			PlayerHangGliderJumpDone( player );
		}
	}

	public static event PlayerAnimationEventDelegate PlayerHangGliderGrabAnimationDone;
	public static void FirePlayerHangGliderGrabAnimationDone( GameObject player )
	{
		if( PlayerHangGliderGrabAnimationDone != null )
		{
			PlayerHangGliderGrabAnimationDone( player );
		}
	}

	public static event PlayerAnimationEventDelegate PlayerHangGliderCanStartFalling;
	public static void FirePlayerHangGliderCanStartFalling( GameObject player )
	{
		if( PlayerHangGliderCanStartFalling != null )
		{
			PlayerHangGliderCanStartFalling( player );
		}
	}

	public static event PlayerAnimationEventDelegate PlayerHangGliderStopColliding;
	public static void FirePlayerHangGliderStopColliding( GameObject player )
	{
		if( PlayerHangGliderStopColliding != null )
		{
			PlayerHangGliderStopColliding( player );
		}
	}
	
	public static event PlayerAnimationEventDelegate PlayerHangGliderLanded;
	public static void FirePlayerHangGliderLanded( GameObject player )
	{
		if( PlayerHangGliderLanded != null )
		{
			PlayerHangGliderLanded( player );
		}
	}

	public static event PlayerAnimationEventDelegate PlayerHangGliderComplete;
	public static void FirePlayerHangGliderComplete( GameObject player )
	{
		if( PlayerHangGliderComplete != null )
		{
			PlayerHangGliderComplete( player );
		}
	}
	
	
	/// <summary>
	/// PlayerLanded, PlayerLandAnimationDone and PlayerLandingRollDone are independent events;
	/// raising one does not raise the others.
	/// </summary>
	public static event PlayerAnimationEventDelegate PlayerLanded;
	public static void FirePlayerLanded( GameObject player )
	{
		if( PlayerLanded != null )
		{
			PlayerLanded( player );
		}
	}

	public static event PlayerAnimationEventDelegate PlayerLandAnimationDone;
	public static void FirePlayerLandAnimationDone( GameObject player )
	{
		if( PlayerLandAnimationDone != null )
		{
			PlayerLandAnimationDone( player );
		}
	}
	
	public static event PlayerAnimationEventDelegate PlayerLandingRollDone;
	public static void FirePlayerLandingRollDone( GameObject player )
	{
		if( PlayerLandingRollDone != null )
		{
			PlayerLandingRollDone( player );
		}
	}
	
	/// <summary>
	/// The jet pack launch, exit and land events here and the smoke events below each have their
	/// own handler list, although they share one delegate type.
	/// </summary>
	public static event PlayerAnimationEventDelegate JetPackLaunchDone;
	public static void FireJetPackLaunchDone( GameObject player )
	{
		if( JetPackLaunchDone != null )
		{
			JetPackLaunchDone( player );
		}
	}
	
	public static event PlayerAnimationEventDelegate JetPackExitStarted;
	public static void FireJetPackExitStarted( GameObject player )
	{
		if( JetPackExitStarted != null )
		{
			JetPackExitStarted( player );
		}
	}

	public static event PlayerAnimationEventDelegate JetPackLandDone;
	public static void FireJetPackLandDone( GameObject player )
	{
		if( JetPackLandDone != null )
		{
			JetPackLandDone( player );
		}
	}

	public static event PlayerAnimationEventDelegate JetPackExitCompleted;
	public static void FireJetPackExitCompleted( GameObject player )
	{
		if( JetPackExitCompleted != null )
		{
			JetPackExitCompleted( player );
		}
	}
	

	/// <summary>
	/// Sled events forward the GameObject unchanged; none of them logs.
	/// </summary>
	public static event PlayerAnimationEventDelegate SledMoveStart;
	public static void FireSledMoveStart( GameObject player )
	{
		if( SledMoveStart != null )
		{
			SledMoveStart( player );
		}
	}

	public static event PlayerAnimationEventDelegate SledMoveStop;
	public static void FireSledMoveStop( GameObject player )
	{
		if( SledMoveStop != null )
		{
			SledMoveStop( player );
		}
	}
	
	public static event PlayerAnimationEventDelegate SledStopDone;
	public static void FireSledStopDone( GameObject player )
	{
		if( SledStopDone != null )
		{
			SledStopDone( player );
		}
	}
	
	public static event PlayerAnimationEventDelegate JetPackSmokeStart;
	public static void FireJetPackSmokeStart( GameObject player )
	{
		if( JetPackSmokeStart != null )
		{
			JetPackSmokeStart( player );
		}
	}
	
	public static event PlayerAnimationEventDelegate JetPackSmokeStop;
	public static void FireJetPackSmokeStop( GameObject player )
	{
		if( JetPackSmokeStop != null )
		{
			JetPackSmokeStop( player );
		}
	}

	public static event PlayerAnimationEventDelegate UmbrellaLiftOff;
	public static void FireUmbrellaLiftOff( GameObject player )
	{
		if( UmbrellaLiftOff != null )
		{
			UmbrellaLiftOff( player );
		}
	}

	/// <summary>
	/// The three SuperJump events each log their own name in debug builds.
	/// </summary>
	public static event PlayerAnimationEventDelegate SuperJumpAirStart;
	public static void FireSuperJumpAirStart( GameObject player )
	{
		// The log runs before the null check, so in debug builds the line is written even when no
		// handler is attached.
		if( Debug.isDebugBuild ) Debug.Log( "[Event] : SuperJumpAirStart" );
		
		if( SuperJumpAirStart != null )
		{
			SuperJumpAirStart( player );
		}
	}
	
	public static event PlayerAnimationEventDelegate SuperJumpAirMidpoint;
	public static void FireSuperJumpAirMidpoint( GameObject player )
	{
		if( Debug.isDebugBuild ) Debug.Log( "[Event] : SuperJumpAirMidpoint" );
		
		if( SuperJumpAirMidpoint != null )
		{
			SuperJumpAirMidpoint( player );
		}
	}
	
	public static event PlayerAnimationEventDelegate SuperJumpAirEnd;
	public static void FireSuperJumpAirEnd( GameObject player )
	{
		if( Debug.isDebugBuild ) Debug.Log( "[Event] : SuperJumpAirEnd" );
		
		if( SuperJumpAirEnd != null )
		{
			SuperJumpAirEnd( player );
		}
	}

	/// <summary>
	/// The TrampJump pair does not log, unlike the SuperJump trio above.
	/// </summary>
	public static event PlayerAnimationEventDelegate TrampJumpAirStart;
	public static void FireTrampJumpAirStart( GameObject player )
	{
		if( TrampJumpAirStart != null )
		{
			TrampJumpAirStart( player );
		}
	
	}

	public static event PlayerAnimationEventDelegate TrampJumpAirEnd;
	public static void FireTrampJumpAirEnd( GameObject player )
	{
		if( TrampJumpAirEnd != null )
		{
			TrampJumpAirEnd( player );
		}
	}

	/// <summary>
	/// Logs in debug builds before notifying handlers, like the SuperJump events.
	/// </summary>
	public static event PlayerAnimationEventDelegate SkateStopEnd;
	public static void FireSkateStopEnd( GameObject player )
	{
		if( Debug.isDebugBuild ) Debug.Log( "[Event] : SkateStopEnd" );
		
		if( SkateStopEnd != null )
		{
			SkateStopEnd( player );
		}
	}

	public static event PlayerAnimationEventDelegate InstrumentDone;
	public static void FireInstrumentDone( GameObject player )
	{
		if( Debug.isDebugBuild ) Debug.Log( "[Event] : InstrumentDone" );
		
		if( InstrumentDone != null )
		{
			InstrumentDone( player );
		}
	}

	/// <summary>
	/// InstrumentAnimators is the only instrument event here without a debug log line.
	/// </summary>
	public static event PlayerAnimationEventDelegate InstrumentAnimators;
	public static void FireInstrumentAnimators( GameObject player )
	{
		if( InstrumentAnimators != null )
		{
			InstrumentAnimators( player );
		}
	}

	public static event PlayerAnimationEventDelegate InstrumentNoiseBegin;
	public static void FireInstrumentNoiseBegin( GameObject player )
	{
		if( Debug.isDebugBuild ) Debug.Log( "[Event] : InstrumentNoiseBegin" );
		
		if( InstrumentNoiseBegin != null )
		{
			InstrumentNoiseBegin( player );
		}
	}

	/// <summary>
	/// The PlayerJumpAir pair carries only a GameObject, separate from the JumpDetails-based
	/// jumping events further down.
	/// </summary>
	public static event PlayerAnimationEventDelegate PlayerJumpAirBegin;
	public static void FirePlayerJumpAirBegin( GameObject player )
	{
		if( Debug.isDebugBuild ) Debug.Log( "[Event] : PlayerJumpAirBegin" );
		
		if( PlayerJumpAirBegin != null )
		{
			PlayerJumpAirBegin( player );
		}
	}

	public static event PlayerAnimationEventDelegate PlayerJumpAirEnd;
	public static void FirePlayerJumpAirEnd( GameObject player )
	{
		if( Debug.isDebugBuild ) Debug.Log( "[Event] : PlayerJumpAirEnd" );
		
		if( PlayerJumpAirEnd != null )
		{
			PlayerJumpAirEnd( player );
		}
	}

	public static event PlayerAnimationEventDelegate PlayerEnterTent;
	public static void FirePlayerEnterTent( GameObject player )
	{
		if( Debug.isDebugBuild ) Debug.Log( "[Event] : PlayerEnterTent" );
		
		if( PlayerEnterTent != null )
		{
			PlayerEnterTent( player );
		}
	}

	public static event PlayerAnimationEventDelegate PlayerExitTent;
	public static void FirePlayerExitTent( GameObject player )
	{
		if( Debug.isDebugBuild ) Debug.Log( "[Event] : PlayerExitTent" );
		
		if( PlayerExitTent != null )
		{
			PlayerExitTent( player );
		}
	}

	/// <summary>
	/// Each skating step has its own parameterless delegate type; the two types are not
	/// interchangeable as instances, though one method can subscribe to both events.
	/// </summary>
	public delegate void IceSkatingFirstStepDelegate();
	public static event IceSkatingFirstStepDelegate IceSkatingFirstStep;
	public static void FireIceSkatingFirstStep()
	{
		if( IceSkatingFirstStep != null )
		{
			IceSkatingFirstStep();
		}
	}

	public delegate void IceSkatingSecondStepDelegate();
	public static event IceSkatingSecondStepDelegate IceSkatingSecondStep;
	public static void FireIceSkatingSecondStep()
	{
		if( IceSkatingSecondStep != null )
		{
			IceSkatingSecondStep();
		}
	}
	
	/// <summary>
	/// footstepType is any string; no set of valid values is enforced here, so an empty or
	/// unexpected string reaches handlers unchanged.
	/// </summary>
	public delegate void PlayerFootstepDelegate( string footstepType );
	public static event PlayerFootstepDelegate PlayerFootstep;
	/// <summary>
	/// This Fire method is named FireFootstep rather than after its event, PlayerFootstep.
	/// </summary>
	public static void FireFootstep( string footstepType )
	{
		if( PlayerFootstep != null )
		{
			PlayerFootstep( footstepType );
		}
	}
#endregion // Player Events

#region Sequence Events

	/// <summary>
	/// Shared by nothing else; the timed variant below uses its own delegate with two extra
	/// parameters.
	/// </summary>
	public delegate void YetiFacePoseDelegate( YetiFacePose pose );
	
	public static event YetiFacePoseDelegate YetiFacePoseChange;
	public static void FireYetiFacePoseChange( YetiFacePose pose )
	{
		// pose is joined to the message through its ToString, so if YetiFacePose is an enum, the
		// log shows the member name.
		if( Debug.isDebugBuild ) Debug.Log( "[Event] : YetiFacePoseChange: " + pose );

		if( YetiFacePoseChange != null )
		{
			YetiFacePoseChange( pose );
		}
	}

	/// <summary>
	/// timeToHold and returnToPrevious are only forwarded; any holding or restoring of an earlier
	/// pose happens in handlers, not in this class.
	/// </summary>
	public delegate void YetiFacePoseTimedDelegate( YetiFacePose pose, float timeToHold, bool returnToPrevious );
	
	public static event YetiFacePoseTimedDelegate YetiFacePoseChangeTimed;

	public static void FireYetiFacePoseChangeTimed( YetiFacePose pose, float timeToHold, bool returnToPrevious )
	{
		// Example log for a hold of 2 seconds with returnToPrevious true: the pose, then " (2):
		// True".
		if( Debug.isDebugBuild ) Debug.Log( "[Event] : YetiFacePoseChangeTimed: " + pose + " (" + timeToHold+ "): " + returnToPrevious );

		if( YetiFacePoseChangeTimed != null )
		{
			YetiFacePoseChangeTimed( pose, timeToHold, returnToPrevious );
		}
	}
#endregion // Sequence Events


#region Campfire Events
	/// <summary>
	/// Both campfire events pass the same kind of GameObject argument and log their names in debug
	/// builds before notifying handlers.
	/// </summary>
	public delegate void CampFireEventDelegate( GameObject handler );
	
	public static event CampFireEventDelegate CampFireStart;
	public static void FireCampFireStart( GameObject handler )
	{
		if( Debug.isDebugBuild ) Debug.Log( "[Event] : CampFireStart" );

		if( CampFireStart != null )
		{
			CampFireStart( handler );
		}
	}

	public static event CampFireEventDelegate CampFireStop;
	public static void FireCampFireStop( GameObject handler )
	{
		if( Debug.isDebugBuild ) Debug.Log( "[Event] : CampFireStop" );

		if( CampFireStop != null )
		{
			CampFireStop( handler );
		}
	}
#endregion // Campfire Events

#region Screen Overlay Events

	/// <summary>
	/// percent is forwarded without clamping, so 1.5f reaches handlers as 1.5f; Color is a struct,
	/// so each handler gets its own copy of targetColor.
	/// </summary>
	public delegate void ScreenFadePercentRequestDelegate( float percent, Color targetColor );
	
	public static event ScreenFadePercentRequestDelegate ScreenFadePercentRequest;
	public static void FireScreenFadePercentRequest( float percent, Color targetColor )
	{
		if( ScreenFadePercentRequest != null )
		{
			ScreenFadePercentRequest( percent, targetColor );
		}
	}
#endregion // Screen Overlay Events




#region Valve Events
	/// <summary>
	/// The valve state is logged with its bool value in debug builds, then forwarded; no previous
	/// state is kept to suppress repeats.
	/// </summary>
	public delegate void WaterValveStateChangeDelegate( bool valveState );
	
	public static event WaterValveStateChangeDelegate WaterValveStateChange;
	public static void FireWaterValveStateChange( bool valveState )
	{
		if( Debug.isDebugBuild ) Debug.Log( "[Event] : WaterValveStateChange: " + valveState );

		if( WaterValveStateChange != null )
		{
			WaterValveStateChange( valveState );
		}
	}
#endregion // Valve Events


#region Camera Events
	/// <summary>
	/// The three camera move delegates have identical signatures but are separate types, one per
	/// event, all carrying CameraMoveDetails.
	/// </summary>
	public delegate void CameraMoveStartDelegate( CameraMoveDetails details );
	public static event CameraMoveStartDelegate CameraMoveStart;
	public static void FireCameraMoveStart( CameraMoveDetails details )
	{
		if( Debug.isDebugBuild ) Debug.Log( "[Event] : CameraMoveStart" );
		
		if( CameraMoveStart != null )
		{
			CameraMoveStart( details );
		}
	}

	public delegate void CameraMoveCompleteDelegate( CameraMoveDetails details );
	public static event CameraMoveCompleteDelegate CameraMoveComplete;
	public static void FireCameraMoveComplete( CameraMoveDetails details )
	{
		if( Debug.isDebugBuild ) Debug.Log( "[Event] : CameraMoveComplete" );
		
		if( CameraMoveComplete != null )
		{
			CameraMoveComplete( details );
		}
	}
	
	/// <summary>
	/// The Fire method only notifies handlers of this request; whether a move actually finishes,
	/// and whether CameraMoveComplete follows, depends on them.
	/// </summary>
	public delegate void RequestCameraMoveFinishDelegate( CameraMoveDetails details );
	public static event RequestCameraMoveFinishDelegate RequestCameraMoveFinish;
	public static void FireRequestCameraMoveFinish( CameraMoveDetails details )
	{
		if( Debug.isDebugBuild ) Debug.Log( "[Event] : RequestCameraMoveFinish" );

		if( RequestCameraMoveFinish != null )
		{
			RequestCameraMoveFinish( details );
		}
	}
	
	/// <summary>
	/// CameraSnapDelegate serves both CameraSnapped and CameraUnsnapped, so one handler can track
	/// both with the same camera and goal arguments.
	/// </summary>
	public delegate void CameraSnapDelegate( Camera camera, Transform goal );
	public static event CameraSnapDelegate CameraSnapped;
	public static void FireCameraSnapped( Camera camera, Transform goal )
	{
		if( CameraSnapped != null )
		{
			CameraSnapped( camera, goal );
		}
	}

	public static event CameraSnapDelegate CameraUnsnapped;
	public static void FireCameraUnsnapped( Camera camera, Transform goal )
	{
		if( CameraUnsnapped != null )
		{
			CameraUnsnapped( camera, goal );
		}
	}

	/// <summary>
	/// The single bool is the only payload; no colour or duration reaches FadingFinished handlers.
	/// </summary>
	public delegate void FadingDelegate( bool fadeIn );
	
	public static event FadingDelegate FadingFinished;
	public static void FireFadingFinished( bool fadeIn )
	{
		if( FadingFinished != null )
		{
			FadingFinished( fadeIn );
		}
	}
#endregion // Camera Events

#region Jumping Events

	/// <summary>
	/// Each of the five jumping events has its own delegate type with the same source and
	/// JumpDetails parameters, raised by separate Fire calls in whatever order callers choose.
	/// </summary>
	public delegate void JumpBeginDelegate( GameObject source, JumpDetails details );
	public static event JumpBeginDelegate JumpBegin;
	public static void FireJumpBegin( GameObject source, JumpDetails details )
	{
		if( JumpBegin != null )
		{
			JumpBegin( source, details );
		}
	}

	public delegate void JumpLiftOffDelegate( GameObject source, JumpDetails details );
	public static event JumpLiftOffDelegate JumpLiftOff;
	public static void FireJumpLiftOff( GameObject source, JumpDetails details )
	{
		if( JumpLiftOff != null )
		{
			JumpLiftOff( source, details );
		}
	}

	public delegate void JumpAirProgressDelegate( GameObject source, JumpDetails details );
	public static event JumpAirProgressDelegate JumpAirProgress;
	/// <summary>
	/// How often JumpAirProgress is raised depends entirely on its callers; this method adds no
	/// throttling.
	/// </summary>
	public static void FireJumpAirProgress( GameObject source, JumpDetails details )
	{
		if( JumpAirProgress != null )
		{
			JumpAirProgress( source, details );
		}
	}

	public delegate void JumpLandDelegate( GameObject source, JumpDetails details );
	public static event JumpLandDelegate JumpLand;
	public static void FireJumpLand( GameObject source, JumpDetails details )
	{
		if( JumpLand != null )
		{
			JumpLand( source, details );
		}
	}

	public delegate void JumpEndDelegate( GameObject source, JumpDetails details );
	public static event JumpEndDelegate JumpEnd;
	public static void FireJumpEnd( GameObject source, JumpDetails details )
	{
		if( JumpEnd != null )
		{
			JumpEnd( source, details );
		}
	}

#endregion // Jumping Events

#region Trampoline Props

	/// <summary>
	/// count is forwarded as given; no check keeps it positive or within any bound.
	/// </summary>
	public delegate void TrampolineUniqueDelegate( GameObject handler, int count );
	public static event TrampolineUniqueDelegate TrampolineUnique;
	public static void FireTrampolineUnique( GameObject handler, int count )
	{
		if( TrampolineUnique != null )
		{
			TrampolineUnique( handler, count );
		}
	}

	public delegate void TrampolineGoalDelegate( GameObject handler );
	public static event TrampolineGoalDelegate TrampolineGoal;
	public static void FireTrampolineGoal( GameObject handler )
	{
		if( TrampolineGoal != null )
		{
			TrampolineGoal( handler );
		}
	}

#endregion Trampoline Props

#region Gate Events
	/// <summary>
	/// Carries the gate's GameObject and its new GateState; the class does not remember the old
	/// state, so an unchanged state still notifies handlers.
	/// </summary>
	public delegate void GateStateChangedDelegate( GameObject source, GateState state );
	public static event GateStateChangedDelegate GateStateChanged;
	public static void FireGateStateChanged( GameObject source, GateState state )
	{
		if (GateStateChanged != null)
		{
			GateStateChanged( source, state );
		}
	}
#endregion
#region Intro Video
	/// <summary>
	/// Parameterless delegate; handlers get no information beyond the call itself.
	/// </summary>
	public delegate void IntroVideoEndedDelegate( );
	public static event IntroVideoEndedDelegate IntroVideoEnded;

	public static void FireIntroVideoEnded()
	{
		if (IntroVideoEnded != null)
		{
			IntroVideoEnded();
		}
	}
#endregion
#region Photosphere
	/// <summary>
	/// Same parameterless pattern as IntroVideoEnded, with its own delegate type.
	/// </summary>
	public delegate void ExitingPhotosphereDelegate();
	public static event ExitingPhotosphereDelegate ExitingPhotosphere;

	public static void FireExitingPhotosphere()
	{
		if (ExitingPhotosphere != null)
		{
			ExitingPhotosphere();
		}
	}
#endregion

#region Host / Server Events
	/// <summary>
	/// The delegate declares no default for value, so the optional 0 exists only on
	/// FireTrackingEvent.
	/// </summary>
	public delegate void TrackingEventDelegate( string category, string action, string label, int value );

	public static event TrackingEventDelegate TrackingEvent;
	/// <summary>
	/// Example: FireTrackingEvent("a", "b", "c") reaches handlers as ("a", "b", "c", 0).
	/// </summary>
	public static void FireTrackingEvent( string category, string action, string label, int value = 0 )
	{
		if( TrackingEvent != null )
		{
			// The strings are passed as given; null or empty category, action or label values are
			// not filtered here.
			TrackingEvent( category, action, label, value );
		}
	}
#endregion // Host / Server Events
}
