/// <summary>
/// Anything that responds to a tap through a single Tap call.
/// </summary>
public interface ITapable {
	void Tap();
}
