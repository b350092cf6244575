using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class DeviceDetection : MonoBehaviour {

    // Returns the model name of the current device
    public static string GetDeviceModel()
    {
        string deviceModel = SystemInfo.deviceModel;
        Debug.Log("Device model: " + deviceModel);
        return deviceModel;
    }
    public void Test()
    {
        if (CanOpenAndroidApp("com.sec.android.app.samsungapps"))
            Debug.Log("Yes");
        else
            Debug.Log("No");
    }
    public static bool IsSamsumgDevice()
    {
        if (DeviceDetection.GetDeviceModel().ToLower().Contains("sm-"))
            return true;
        else
            return false;
    }

    public static bool CanOpenSamsungStore()
    {
        return CanOpenAndroidApp("com.sec.android.app.samsungapps");
       
    }
    public static bool CanOpenAndroidApp(string bundleID)
    {
        // fetch the "player activity" from which the app was started
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unityPlayer
            .GetStatic<AndroidJavaObject>("currentActivity");

        // fetch the package manager
        AndroidJavaObject packageManager = currentActivity
            .Call<AndroidJavaObject>("getPackageManager");
        Debug.Log(" ********LaunchOtherApp ");
        AndroidJavaObject  launchIntent = null;
        try
        {
            // check if the app is installed or not
            launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", bundleID);
            // this will return null if app is not installed
        }
        catch (System.Exception e)
        {
            Debug.Log("exception" + e.Message);
        }
        packageManager.Dispose();
        currentActivity.Dispose();
        unityPlayer.Dispose();
        if (launchIntent == null)
            return false;

        launchIntent.Dispose();
        return true;
    }
}
