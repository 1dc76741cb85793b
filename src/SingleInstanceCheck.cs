using System.IO;
using QuavaVex.Services;
using UnityEngine;

/// <summary>
/// Lets only one instance of the program run: the first holds a lock on a file in the temp
/// folder; a later one finds it locked and quits before the main scene loads.
/// </summary>
public class SingleInstanceCheck : MonoBehaviour
{
    public static bool noInstanceDetected;

    private static FileStream instanceLock;

    private void Awake()
    {
        if (instanceLock != null)
        {
            noInstanceDetected = true;
            return;
        }

        string lockPath = Path.Combine(Path.GetTempPath(), Application.productName + ".instance.lock");
        FileStream stream = null;
        try
        {
            stream = new FileStream(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            stream.Lock(0, 1);
            instanceLock = stream;
            noInstanceDetected = true;
            Application.quitting += ReleaseLock;
        }
        catch (IOException)
        {
            stream?.Dispose();
            noInstanceDetected = false;
            ErrorInformer.AddMessage("Another instance is already running. Quitting.");
            Application.Quit();
        }
    }

    private static void ReleaseLock()
    {
        Application.quitting -= ReleaseLock;
        instanceLock?.Dispose();
        instanceLock = null;
        noInstanceDetected = false;
    }
}
