using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Concrete element of a sequence with a name and a length, which raises
/// events as it starts, progresses and ends
/// </summary>
public class SequenceElement<T> : ISequenceElement<T>, ISequenceElementListener<T>
{
    string name;
    float length;

    /// <summary>
    /// Constructor takes a name as a string and a length as a float, these
    /// could be mapped from some data file down the road
    /// </summary>
    public SequenceElement(string name, float length)
    {
        this.name = name;
        this.length = length;
    }

    /// <summary>
    /// Events raised when the element starts, progresses and ends
    /// </summary>
    public event SequenceEvent<T> ElementStartEvent;
    public event SequenceEvent<T> ElementProgressEvent;
    public event SequenceEvent<T> ElementEndEvent;

    public string Name
    {
        get
        {
            return name;
        }
    }

    public float Length
    {
        get
        {
            return length;
        }
    }
    
    public void ElementStart(ISequenceContext context, T state)
    {
        if (ElementStartEvent != null)
        {
            ElementStartEvent(context, state);
        }
    }

    public void ElementProgress(ISequenceContext context, T state)
    {
        if (ElementProgressEvent != null)
        {
            ElementProgressEvent(context, state);
        }
    }

    public void ElementEnd(ISequenceContext context, T state)
    {
        if (ElementEndEvent != null)
        {
            ElementEndEvent(context, state);
        }
    }
}

/// <summary>
/// Sequence is a concrete implementation of ISequence that runs its elements
/// one after another, passing the state T to each of them
/// </summary>
public class Sequence<T> : ISequence<T>, ISequenceState, ISequenceContext
{
    /// <summary>
    /// When started, this is the Unity.Time.time that the sequence started at
    /// </summary>
    float sequenceStartTime;

    /// <summary>
    /// How long the sequence lasts
    /// </summary>
    float sequenceLength;

    /// <summary>
    /// From [0, 1], how long through the sequence we are
    /// </summary>
    float sequenceProgress;

    /// <summary>
    /// Whether the current element is the first element
    /// </summary>
    bool isElementFirst;
    
    bool isElementLast;

    /// <summary>
    /// When started, this is the Unity.Time.time that the current element
    /// started at.
    /// </summary>
    float elementStartTime;

    /// <summary>
    /// From [0, 1], how long through the current element we are
    /// </summary>
    float elementProgress;

    List<ISequenceElement<T>> elements = new List<ISequenceElement<T>>();

    bool running;

    /// <summary>
    /// Default constructor builds an empty sequence
    /// </summary>
    public Sequence()
    {
    }

    /// <summary>
    /// Primary constructor that builds a sequence from multiple elements
    /// </summary>
    public Sequence(IEnumerable<ISequenceElement<T>> elements)
    {
        this.elements = elements.ToList();
        CalculateSequence();
    }

    /// <summary>
    /// Events raised when the sequence starts and ends
    /// </summary>
    public event SequenceEvent<T> SequenceStartEvent;
    public event SequenceEvent<T> SequenceEndEvent;

    public float SequenceStartTime
    {
        get
        {
            return sequenceStartTime;
        }
    }
    
    public float SequenceLength
    {
        get
        {
            return sequenceLength;
        }
    }
    
    public float SequenceProgress
    {
        get
        {
            return sequenceProgress;
        }
    }

    public bool IsElementFirst
    {
        get
        {
            return isElementFirst;
        }
    }
    
    public bool IsElementLast
    {
        get
        {
            return isElementLast;
        }
    }
    
    public float ElementStartTime
    {
        get
        {
            return elementStartTime - sequenceStartTime;
        }
    }
    
    public float ElementProgress
    {
        get
        {
            return elementProgress;
        }
    }

    public ISequenceState SequenceState
    {
        get
        {
            return this;
        }
    }
    
    /// <summary>
    /// Adds an element with the given name and length and returns it
    /// </summary>
    public SequenceElement<T> AddElement(string name, float length)
    {
        var element = new SequenceElement<T>(name, length);
        elements.Add(element);

        return element;
    }

    void CalculateSequence()
    {
        // epic loop to take each element and get the total
        // sequence length, yay!
        sequenceLength = 0;
        for (int i=0; i<elements.Count; ++i)
        {
            var element = elements[i];
            sequenceLength += element.Length;
        }
    }

    /// <summary>
    /// Runs the sequence, note, this is an enumerable IEnumerator coroutine. When passed
    /// to StartCoroutine on a MonoBehaviour, will step every fixed update if fixedUpdate is true,
    /// and every frame if fixedUpdate is false.
    /// </summary>
    public IEnumerator Run(T state, bool fixedUpdate)
    {
        running = true;

        sequenceStartTime = Time.time;

        elementStartTime = sequenceStartTime;

        sequenceProgress = 0;
        elementProgress = 0;

        isElementFirst = true;
        // A single element is both first and last.
        isElementLast = elements.Count == 1;

        // Recomputed on each run so elements added through AddElement are counted.
        CalculateSequence();

        // Yielding null waits one frame, while WaitForFixedUpdate waits for the next physics step.
        WaitForFixedUpdate wait = fixedUpdate ?
            new WaitForFixedUpdate() :
            null;

        if (elements.Count > 0)
        {
            int curElementIndex = 0;
            ISequenceElement<T> curElement = elements[0];

            if (SequenceStartEvent != null)
            {
                SequenceStartEvent(this, state);
            }

            // first update is same as start
            curElement.ElementStart(this, state);
            yield return wait;

            while (true)
            {
                // when the sequence starts
                float sequenceEllapsed = Time.time - sequenceStartTime;

                // mixin sequence state properties
                sequenceProgress = Mathf.Clamp01(sequenceEllapsed / sequenceLength);

                // when the current element starts
                float elementEllapsed = Time.time - elementStartTime;
               
                // mixin current element state properties
                elementProgress = Mathf.Clamp01(elementEllapsed / curElement.Length);

                // Update element progress
                curElement.ElementProgress(this, state);

                // Clamp01 gives exactly 1 once elapsed reaches the length, so this equality is
                // reached and not missed through rounding.
                if (elementProgress == 1)
                {
                    // End current element
                    curElement.ElementEnd(this, state);

                    curElementIndex++;
                    if (curElementIndex >= elements.Count)
                    {
                        // Done with elements exit main coroutine update loop
                        break;
                    }

                    // New current element
                    curElement = elements[curElementIndex];

                    // calculate out play back past the end of the element that ended
                    float elementLeftOver = elementEllapsed - elements[curElementIndex - 1].Length;
                    elementStartTime = (Time.time - elementLeftOver);

                    // recalculate progress for new current element with leftover
                    elementEllapsed = (Time.time - elementStartTime);
                    elementProgress = Mathf.Clamp01(elementEllapsed / curElement.Length);

                    isElementFirst = false;
                    isElementLast = curElementIndex == elements.Count - 1;
                    curElement.ElementStart(this, state);
                    // At most one element advances per step, so a long frame spreads several short
                    // elements over several steps.
                    curElement.ElementProgress(this, state);
                }
                                    
                // for now return same
                yield return wait;
            }
        }

        // An empty sequence raises only the end event, with no start event.
        if (SequenceEndEvent != null)
        {
            SequenceEndEvent(this, state);
        }
    
        running = false;
    }
}
