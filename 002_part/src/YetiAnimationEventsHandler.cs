using UnityEngine;

public class YetiAnimationEventsHandler : MonoBehaviour {
    void HangGliderStartRunning() {
        CustomEvents.FirePlayerHangGliderStartRunning(this.gameObject);
    }

    void HangGliderJump() {
        CustomEvents.FirePlayerHangGliderJump(this.gameObject);
    }

	void HangGliderJumpDone() {
        CustomEvents.FirePlayerHangGliderJumpDone(this.gameObject);
    }

    void HangGliderGrabAnimationDone() {
        CustomEvents.FirePlayerHangGliderGrabAnimationDone(this.gameObject);
    }

    void HangGliderCanStartFalling() {
        CustomEvents.FirePlayerHangGliderCanStartFalling(this.gameObject);
    }

	void Landed () {
        CustomEvents.FirePlayerLanded(this.gameObject);
	}

	void LandingRollDone() {
        CustomEvents.FirePlayerLandingRollDone(this.gameObject);
    }

    void LandAnimationDone() {
        CustomEvents.FirePlayerLandAnimationDone(this.gameObject);
    }

    void JetPackLaunchDone() {
        CustomEvents.FireJetPackLaunchDone(this.gameObject);
    }

    void JetPackLandDone() {
        CustomEvents.FireJetPackLandDone(this.gameObject);
    }

    void SledMoveStart() {
        CustomEvents.FireSledMoveStart(this.gameObject);
    }

    void SledMoveStop() {
        CustomEvents.FireSledMoveStop(this.gameObject);
    }

    void SledStopDone() {
        CustomEvents.FireSledStopDone(this.gameObject);
    }

    void JetPackSmokeStart() {
        CustomEvents.FireJetPackSmokeStart(this.gameObject);
    }

    void JetPackSmokeStop() {
        CustomEvents.FireJetPackSmokeStop(this.gameObject);
    }

    void UmbrellaLiftOff() {
        CustomEvents.FireUmbrellaLiftOff(this.gameObject);
    }

    void SuperJumpAirStart() {
        CustomEvents.FireSuperJumpAirStart(this.gameObject);
    }

    void SuperJumpAirMidpoint() {
        CustomEvents.FireSuperJumpAirMidpoint(this.gameObject);
    }

    void SuperJumpAirEnd() {
        CustomEvents.FireSuperJumpAirEnd(this.gameObject);
    }

    void TrampJumpAirStart() {
        CustomEvents.FireTrampJumpAirStart(this.gameObject);
    }

    void TrampJumpAirEnd() {
        CustomEvents.FireTrampJumpAirEnd(this.gameObject);
    }

    void TrampJumpLandJumpAgainPoint() {
    }

    void JumpLand() {
        CustomEvents.FireJumpLand(this.gameObject, new JumpDetails());
    }

    void InstrumentDone() {
        CustomEvents.FireInstrumentDone(this.gameObject);
    }

    void InstrumentAnimators() {
        CustomEvents.FireInstrumentAnimators(this.gameObject);
    }

    void InstrumentNoiseBegin() {
        CustomEvents.FireInstrumentNoiseBegin(this.gameObject);
    }

    void JumpAirBegin() {
        CustomEvents.FirePlayerJumpAirBegin(this.gameObject);
    }

    void JumpAirEnd() {
        CustomEvents.FirePlayerJumpAirEnd(this.gameObject);
    }

    void SkateStopEnd() {
#if UNITY_EDITOR
        Debug.Log("skate stop end");
#endif
        CustomEvents.FireSkateStopEnd(this.gameObject);
    }

    void FacePose(string poseName) {
        YetiFacePose face = (YetiFacePose) System.Enum.Parse(typeof(YetiFacePose), poseName);
        CustomEvents.FireYetiFacePoseChange(face);
    }

    void Footstep(string footstepType) {
        CustomEvents.FireFootstep(footstepType);
    }

    void IceSkateFirstStep() {
        CustomEvents.FireIceSkatingFirstStep();
    }

    void IceSkateSecondStep() {
        CustomEvents.FireIceSkatingSecondStep();
    }

    //yeti head tent

    void EnterTent() {
        CustomEvents.FirePlayerEnterTent(this.gameObject);
    }

    void ExitTent() {
        CustomEvents.FirePlayerExitTent(this.gameObject);
    }
}
