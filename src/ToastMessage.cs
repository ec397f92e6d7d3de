using UnityEngine;

public static class ToastMessage
{
    private static AndroidJavaObject currentActivity;
    private static AndroidJavaClass UnityPlayer;
    private static AndroidJavaObject context;

    public static void ShowToast(string message)
    {
#if UNITY_ANDROID
        if (Application.platform == RuntimePlatform.Android)
        {
            UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
            // A toast needs a looper, so it is made and shown on the activity's UI thread.
            currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                AndroidJavaClass Toast = new AndroidJavaClass("android.widget.Toast");
                AndroidJavaObject javaString = new AndroidJavaObject("java.lang.String", message);
                AndroidJavaObject toast = Toast.CallStatic<AndroidJavaObject>("makeText", context, javaString, Toast.GetStatic<int>("LENGTH_SHORT"));
                toast.Call("show");
            }));
        }
#endif
    }
}
