namespace Scripting
{
	//
	//	Provides the linear progress of an animation and whether it should stop
	//
	public interface IAnimationProgressProvider
	{
		/// <summary>
		/// Stop lets the provider end the animation regardless of progress.
		/// </summary>
		float LinearProgress { get; }
		bool Stop { get; }
	}
}
