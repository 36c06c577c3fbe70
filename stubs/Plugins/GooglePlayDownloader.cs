// Stand-in for the Google Play OBB downloader plugin: answers as a desktop player does, with no
// expansion files and no external storage (every path is null); FetchOBB only logs.
using UnityEngine;

public static class GooglePlayDownloader
{
    public static bool RunningOnAndroid()
    {
        return Application.platform == RuntimePlatform.Android;
    }

    public static string GetExpansionFilePath()
    {
        return null;
    }

    public static string GetMainOBBPath(string expansionFilePath)
    {
        return null;
    }

    public static string GetPatchOBBPath(string expansionFilePath)
    {
        return null;
    }

    public static void FetchOBB()
    {
        Debug.Log("[GooglePlayDownloader] FetchOBB: no expansion files off Android");
    }
}
