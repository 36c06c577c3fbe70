//
//	Choose the action button icon here
//

public enum ActionButtonIcon
{
	DefaultAction,
	Jump,
	PopBalloon,
	Use,
	Enter,
	Exit,
	Cancel
}
