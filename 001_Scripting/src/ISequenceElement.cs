 
 /**
  * A sequence element represents an effect or sound that can be played
  * as part of a sequence. It knows how long it lasts, and how to trigger
  * and stop its effect when a sequence runs.
  * 
  * The context allows access to the position of characters, the
  * time, etc.
  * 
  * The state is passed from the sequence to the element so that
  * the element can know the progress of the sequence.
  * 
  * Note that multiple elements can be added to a sequence.
  * The same sequence element instance can be added multiple times to the
  * same sequence to have an effect multiple times. In this case, both
  * elements must be run in parallel.
  */
 public interface ISequenceElementListener<T> {
     /**
      * Triggers the effect. Called when a sequence reaches the time.
      * */
     void ElementStart (ISequenceContext context, T state);
     
     /**
      * Called periodically.
      * Useful if an effect is continuous and affected by player movement.
      * The state can give you the progress within the element, the
      * progress in the sequence, whether this is the last element of
      * a sequence, and more. */
     void ElementProgress (ISequenceContext context, T state);
     
     /**
      * Stops the effect or sound.
      * */
     void ElementEnd (ISequenceContext context, T state);
 }
 
 /**
  * Also requires a way to specify the length of the element.
  */
 public interface ISequenceElement<T> : ISequenceElementListener<T> {
     // The name identifies the effect or sound, mostly for debugging.
     string Name { get; }
     
     // The length of the effect or sound, in seconds.
     float Length { get; }
 }
