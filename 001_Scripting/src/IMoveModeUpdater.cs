/*
 * Movement modes, and the role that picks one mode on each character update. Aliases such as Walk,
 * RUN and Idle share Default's value of 0, so they compare equal to it, and ToString may print any
 * of those names.
 */
using UnityEngine;
 
public enum MoveMode {
    Default,
    HangGlider,
    JetPack,
    Umbrella,
    Trampoline,
    IceSkate,
    Sled,
    Balloon,
    Walk = Default,
    RUN = Default,
    Idle = Default,
    ThreeD = IceSkate,
    TRAMPOLINE = Trampoline,
    Jetpack = JetPack,
}

 public interface IMoveModeUpdater {
     MoveMode UpdateMoveMode(ICharacterUpdateContext context);
 }
