// Stand-in for the Android runtime-permission plugin's PermissionCallbackReceiver: no dialog is
// shown. As on a desktop player, permissions are held (unless a test sets Granted to false); a
// request answers at once through PermissionRequestStatus and a dialog closes at once through
// DialogClosed. Calls are logged and recorded in Requests.
using System.Collections.Generic;
using UnityEngine;

public class PermissionCallbackReceiver
{
    public const string ACCESS_FINE_LOCATION = "android.permission.ACCESS_FINE_LOCATION";

    public delegate void PermissionRequestStatusHandler(string permission, bool granted);
    public delegate void DialogClosedHandler();

    public static event PermissionRequestStatusHandler PermissionRequestStatus;
    public static event DialogClosedHandler DialogClosed;

    /// <summary>
    /// Every request and dialog, in order, e.g. "RequestPermission(android.permission...)".
    /// </summary>
    public static readonly List<string> Requests = new List<string>();

    // What the user answers to every permission.
    public static bool Granted = true;

    private static PermissionCallbackReceiver instance;

    public static PermissionCallbackReceiver GetPermissionCallbackReceiver()
    {
        if (instance == null)
        {
            instance = new PermissionCallbackReceiver();
        }
        return instance;
    }

    public bool HasPermission(string permission)
    {
        return Granted;
    }

    public bool ShouldShowRequestPermissionRationale(string permission)
    {
        return false;
    }

    public void RequestPermission(string permission)
    {
        Record("RequestPermission(" + permission + ")");
        if (PermissionRequestStatus != null)
        {
            PermissionRequestStatus(permission, Granted);
        }
    }

    public void ShowDialog(string title, string message, string buttonText)
    {
        Record("ShowDialog(" + title + ")");
        if (DialogClosed != null)
        {
            DialogClosed();
        }
    }

    private static void Record(string request)
    {
        Requests.Add(request);
        Debug.Log("[PermissionCallbackReceiver] " + request);
    }
}
