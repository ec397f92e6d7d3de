// Stand-in for the Android runtime-permissions plugin (AndroidPermissionsManager and its callback):
// the device grants every request, unless a test has the user deny the next one; grants last for the install
// (kept in PlayerPrefs).
using System;
using UnityEngine;

public class AndroidPermissionCallback
{
	private readonly Action<string> _onGranted;
	private readonly Action<string> _onDenied;

	public AndroidPermissionCallback(Action<string> onGrantedCallback, Action<string> onDeniedCallback)
	{
		_onGranted = onGrantedCallback;
		_onDenied = onDeniedCallback;
	}

	internal void OnPermissionGranted(string permissionName)
	{
		if (_onGranted != null) _onGranted(permissionName);
	}

	internal void OnPermissionDenied(string permissionName)
	{
		if (_onDenied != null) _onDenied(permissionName);
	}
}

public static class AndroidPermissionsManager
{
	private const string GRANTED_KEY_PREFIX = "AndroidPermissionsStandIn.";

	public static bool IsPermissionGranted(string permissionName)
	{
		return PlayerPrefs.GetInt(GRANTED_KEY_PREFIX + permissionName, 0) == 1;
	}

	/// <summary>Test hook (not the plugin's API): the user denies the next request's system dialog.</summary>
	public static bool DenyNextRequest;

	public static void RequestPermission(string[] permissionNames, AndroidPermissionCallback callback)
	{
		if (DenyNextRequest)
		{
			DenyNextRequest = false;
			foreach (string permission in permissionNames)
			{
				StandInLog.Record("AndroidPermissions", "denied " + permission);
				if (callback != null) callback.OnPermissionDenied(permission);
			}
			return;
		}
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
