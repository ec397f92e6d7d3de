// Stand-in for the Android runtime-permissions plugin (AndroidPermissionsManager and its callback):
// the device grants every request; grants last for the install (kept in PlayerPrefs).
using System;
using UnityEngine;

public class AndroidPermissionCallback
{
	private readonly Action<string> _onGranted;

	public AndroidPermissionCallback(Action<string> onGrantedCallback, Action<string> onDeniedCallback)
	{
		// This device never denies, so the denied callback is never called.
		_onGranted = onGrantedCallback;
	}

	internal void OnPermissionGranted(string permissionName)
	{
		if (_onGranted != null) _onGranted(permissionName);
	}
}

public static class AndroidPermissionsManager
{
	private const string GRANTED_KEY_PREFIX = "AndroidPermissionsStandIn.";

	public static bool IsPermissionGranted(string permissionName)
	{
		return PlayerPrefs.GetInt(GRANTED_KEY_PREFIX + permissionName, 0) == 1;
	}

	public static void RequestPermission(string[] permissionNames, AndroidPermissionCallback callback)
	{
		foreach (string permission in permissionNames)
		{
			PlayerPrefs.SetInt(GRANTED_KEY_PREFIX + permission, 1);
			StandInLog.Record("AndroidPermissions", "granted " + permission);
		}
		PlayerPrefs.Save();
		foreach (string permission in permissionNames)
		{
			if (callback != null) callback.OnPermissionGranted(permission);
		}
	}
}
