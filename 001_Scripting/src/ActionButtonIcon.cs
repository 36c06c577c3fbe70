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
	Cancel,
	None,
	POP_WHITE,
	POP_BLACK,
	Hand,
	Bail,
	TakeOff,
	UMBRELLA,
	BINOCS,
	Backpack,
	HangGlide,
	Look,
	Look360,
	SledStop,
	Up,
	Bow,
	AttackButton,
	FadedAttackButton,
	ACTION = DefaultAction,
	Default = DefaultAction,
	JUMP = Jump,
	Jumping = Jump,
	POP_BALLOON = PopBalloon,
	Pop = PopBalloon,
	USE = Use,
	ENTER = Enter,
	EXIT = Exit,
	CANCEL = Cancel,
	NONE = None,
	BLANK = None
}
