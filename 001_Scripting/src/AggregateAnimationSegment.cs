/*
 * Plays a list of animation segments back to back as one segment, mapping one 0–1 progress onto
 * the child that covers it and rescaling it to that child's own 0–1 range. Each child's Start runs
 * once, when it first becomes active.
 */
using System.Collections.Generic;
using UnityEngine;

public class AggregateAnimationSegment : IAnimationSegment {
	public List<IAnimationSegment> segments;
	public float[] lengths;
	public float[] cumulativeLengths;

	public bool[] calledStart;

	public AggregateAnimationSegment( List<IAnimationSegment> segments, float[] lengths ){
		this.segments = segments;
		this.lengths = lengths;

		cumulativeLengths = new float[ lengths.Length ];
		calledStart = new bool[ lengths.Length ];

		float totalTime = 0;
		for ( int i = 0; i < segments.Count; ++i ) {
			totalTime += lengths[i];
			calledStart[i] = false;
		}
		for ( int i = 0; i < segments.Count; ++i ) {
			// Normalizes the caller's lengths array in place; for example, lengths 1 and 3 become
			// 0.25 and 0.75, with cumulative ends 0.25 and 1.0.
			lengths[i] /= totalTime;

			if ( i > 0 ) cumulativeLengths[i] = cumulativeLengths[i-1] + lengths[i];
			else cumulativeLengths[i] = lengths[i];
		}
	}

	public void Start( Transform transform ){
		if ( !calledStart[0] ){
			segments[0].Start( transform );
			calledStart[0] = true;
		}
	}

	public void Reset(){
	}

	public void Update( float linearProgress, Transform transform ){
		float currentLength = 0;
		for ( int i = 0; i < segments.Count; ++i ) {
			float length = cumulativeLengths[i] - currentLength;

			// The last segment also accepts progress at or beyond its end, so progress 1.0 still
			// reaches it.
			if ( linearProgress >= currentLength && ( linearProgress < cumulativeLengths[i] || i == segments.Count - 1 ) ) {
				if ( !calledStart[i] ){
					segments[i].Start( transform );
					calledStart[i] = true;
				}
				float currentProgress = Mathf.Clamp01( (linearProgress - currentLength) / (length) );
				segments[i].Update( currentProgress, transform );
				break;
			}
			currentLength = cumulativeLengths[i];
		}
	}
}
