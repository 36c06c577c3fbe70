using System.Collections;

 /**
  * Defines a sequences as a series of IElements called at given
  * times from the start of the sequence.
  * 
  * Each element has a method to trigger it, a method to stop it, and a
  * method to make it react to context. The element classes know
  * how to play animations, what sounds to play, and generate callbacks at
  * the right time.
  * 
  * Sequences are meant to be driven by occurances in animation.
  * */
 public interface ISequence<T> {
     /**
      * Call this method anywhere (probably from a co routine) to start the sequence.
      * The sequence starts when called and ends when the IEnumerator is completes.
      * 
      * Regular sequences should return WaitForEndOfFram from the enumerator.
      * Physics calculations should return WaitForFixedUpdate from the enumerator.
      * 
      * Between calls to WaitForEndOfFrame and WaitForFixedUpdate, Elements dispatches ElementProgress calls until
      * the sequence completes. 
      * 
      * The state object is passed into the ElementProgress and ElementEnd methods as an opaque object (it is created
      * by the sequence code, and passed back to the sequence code). Being opaque means all Elements can understand
      * the state objects.
      **/
     IEnumerator Run (T state, bool fixedUpdate);
 }
