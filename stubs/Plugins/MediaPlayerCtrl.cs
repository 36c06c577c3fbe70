// Stand-in for the Easy Movie Texture MediaPlayerCtrl: no video is decoded. The player is ready
// one frame after Start (OnReady), and Play "plays" for duration seconds of game time, then
// raises OnEnd. Stop ends playback without OnEnd.
using System.Collections;
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
    public delegate void VideoReady();
    public delegate void VideoEnd();

    public VideoReady OnReady;
    public VideoEnd OnEnd;

    // How long the stand-in video lasts, in seconds.
    public float duration = 10f;

    private bool ready;
    private bool playing;
    // Each Play gets a new number, so a stopped or restarted playback's coroutine ends quietly.
    private int playback;

    public bool IsReady
    {
        get { return ready; }
    }

    public bool IsPlaying
    {
        get { return playing; }
    }

    void Start()
    {
        StartCoroutine(Load());
    }

    // Readiness is reported after every Start of the frame has run, so listeners added in Start
    // hear it.
    private IEnumerator Load()
    {
        yield return null;
        ready = true;
        Debug.Log("[MediaPlayerCtrl] ready");
        if (OnReady != null)
        {
            OnReady();
        }
    }

    public void Play()
    {
        if (playing)
        {
            return;
        }
        playing = true;
        playback++;
        Debug.Log("[MediaPlayerCtrl] Play");
        StartCoroutine(PlayFor(playback, Time.time + duration));
    }

    public void Stop()
    {
        if (playing)
        {
            Debug.Log("[MediaPlayerCtrl] Stop");
        }
        playing = false;
        playback++;
    }

    private IEnumerator PlayFor(int thisPlayback, float endTime)
    {
        while (Time.time < endTime)
        {
            yield return null;
            if (thisPlayback != playback)
            {
                yield break;
            }
        }
        playing = false;
        Debug.Log("[MediaPlayerCtrl] end");
        if (OnEnd != null)
        {
            OnEnd();
        }
    }
}
