using UnityEngine;

namespace Scripting
{
	//
	//	An animation segment, can do any series of operations on a transform given progress time
	//
	public interface IAnimationSegment
	{
		/// <summary>
		/// Start is called before Update receives progress values.
		/// </summary>
		void Start( Transform transform );
		void Update( float linearProgress, Transform transform );
	}
}
