/*
 * Keeps a single GameDataManager instance, starts the global data, sim data and SimConnect on
 * Start, and stops SimConnect on quit.
 */
using Assets.Race_Hub_Scripts.Services.SimData;
using UnityEngine;

public class GameDataManager : MonoBehaviour
{
    public bool enableGameData;
    public static GameDataManager Instance { get; private set; }

    void Awake()
    {
        SingletonInstanceCheck();
    }

    void Start()
    {
        GlobalData.Initialize();
        GlobalSimData.Clear(0, false, null);
        SimConnect.Start();
    }

    private void SingletonInstanceCheck()
    {
        // A later duplicate destroys its own GameObject, so the first instance stays in Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    void OnApplicationQuit() { SimConnect.Stop(); }
}
