/// <summary>
/// Contract with Start and a CustomFixedUpdate step for updates driven from outside.
/// </summary>
public interface IFixedUpdatable
{
	void Start();
	void CustomFixedUpdate();
}
