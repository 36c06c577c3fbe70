/// <summary>
/// Movement input handed to InputStateListeners: forward/backward and left/right rotation amounts.
/// </summary>
public class InputState {
	public float moveForwardBackward;
	public float rotateLeftRight;
}
