/// <summary>
/// Exposes a settable canceled flag for an operation that can be stopped.
/// </summary>
public interface ICancelable
{
	bool Canceled { get; set; }
}
