using System.Threading;
using System.Threading.Tasks;
using QuavaVex.Services;
using QuavaVex.Services.DAO;
using QuavaVex.SimSportsDevices.Devices;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using QuavaVex.SimSportsDevices.Manager;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Inspector-triggered test for the wheel's device communicator queues. Ticking a bool runs its
/// test once on the next Update: one test queues a blocking sleep on the regular queue, the other
/// pushes several unique-replacement commands from the main thread and from thread-pool tasks. Each
/// queued action reports its data through ErrorInformer, so the messages show which entries ran.
/// Both tests use the first steering wheel found and do nothing if there is none.
/// </summary>
public class UniqueReplacementQueueTestScript : MonoBehaviour
{
    private SimSportsSteeringWheel _steeringWheel;
    
    public bool runFunctionalityTest;
    public bool runDelayTest;
    public int delayTestSleepTime = 3000;

    private DeviceUsbCommunicatorHidV2 daoExtended;

    private void Update()
    {
        if (runFunctionalityTest)
        {
            // Cleared before running, so each tick starts the test only once.
            runFunctionalityTest = false;

            TestUniqueReplacementQueue();
        }

        if (runDelayTest)
        {
            runDelayTest = false;

            TestDelayInRegularQueue();
        }
    }

    private void TestDelayInRegularQueue()
    {
        var wheels = GlobalDeviceManager.GetAllDevicesOfType<SimSportsSteeringWheel>();
        _steeringWheel = wheels.Count > 0 ? wheels[0] : null;

        if (_steeringWheel == null)
        {
            return;
        }

        daoExtended = _steeringWheel.DeviceCommunicator;

        daoExtended.AddToQueue(() =>
        {
            // Holds the queue's worker for delayTestSleepTime milliseconds, so later entries wait
            // behind it.
            Thread.Sleep(delayTestSleepTime);
        });
    }

    private void TestUniqueReplacementQueue()
    {
        var wheels = GlobalDeviceManager.GetAllDevicesOfType<SimSportsSteeringWheel>();
        _steeringWheel = wheels.Count > 0 ? wheels[0] : null;

        if (_steeringWheel == null)
        {
            return;
        }

        daoExtended = _steeringWheel.DeviceCommunicator;

        // The same command key is queued twice with the same action.
        daoExtended.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.SetSimDataBufferFlag, TestMethodNoArgs);
        daoExtended.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.SetSimDataBufferFlag, TestMethodNoArgs);

        AddToQueueWithData(15969);
        AddToQueueWithData(9549);
        AddToQueueWithData(10000);
        AddToQueueWithData(5000);

        for (ushort i = 0; i < 10; i++)
        {
            // Integer Range excludes the upper bound, giving 0 to 4 ms; it is drawn on the main
            // thread before the task starts.
            int rnd = Random.Range(0, 5);
            // Per-iteration copy, so each task queues its own index.
            ushort ii = i;
            Task.Run(() =>
            {
                Thread.Sleep(rnd);
                AddToQueueWithData(ii);
            });
        }

        Task.Run(() =>
        {
            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(1);
            }
        });
    }

    private void TestMethodNoArgs()
    {
        ErrorInformer.AddErrorMessage("Test method no args");
    }

    private void AddToQueueWithData(ushort data)
    {
        // Each call builds a new closure over data, so the logged message shows which entry for
        // the SetRpm key was run.
        daoExtended.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.SetRpm, () => { TestMethodWithArgs(data); });
    }


    private void TestMethodWithArgs(ushort data)
    {
        ErrorInformer.AddErrorMessage($"Test method with data: {data}");
    }
}
