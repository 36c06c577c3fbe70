 /**
  * Exposes an element's state to sequence elements. So, for example, the
  * total length of the sequence is exposed, as well as progress within this
  * particular element and the sequence as a whole.
  */
 public interface ISequenceState {
     /** the start time of this whole sequence as measured from Time */
     float SequenceStartTime { get; }
     
     /** the sequence's length in seconds */
     float SequenceLength { get; }
     
     /** 0 to 1 indicator of progress through the sequence */
     float SequenceProgress { get; }
 
     /** true if this is the first element of the sequence */
     bool IsElementFirst { get; }
     
     /** true if this is the last element of the sequence */
     bool IsElementLast { get; }
     
     /** the start time of this particular element's effect in seconds from
      * the start of sequence. If IsElementFirst is true, this will be 0. 
      * */
     float ElementStartTime { get; }
 
     /** 0 to 1 indicator of the progress through this particular element. */
     float ElementProgress { get; }
 }
