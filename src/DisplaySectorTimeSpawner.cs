/*
 * Builds a column of sector time rows for the current lap from a prefab, binding each row's texts
 * and colors to per-sector game data. Start creates rows for sectors already passed; Update
 * compares the current sector count with the last one seen, spawning a row when it rises and
 * rebinding rows to last-lap values when it falls. After each spawn the list is trimmed past five
 * rows and older duplicates of the same sector lose their delta and fade. Every frame, rows whose
 * bound data no longer qualifies are destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Race_Hub_Scripts.Services.SimData;
using MyBox;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;

public class DisplaySectorTimeSpawner : MonoBehaviour
{

    [SearchableEnum]
    [SerializeField] private GameDataIdentifier sectorCountData = GameDataIdentifier.SectorCount;
    [SearchableEnum]
    [SerializeField] private GameDataIdentifier currentSectorLap = GameDataIdentifier.CurrentSectLap;
    
    /// <summary>
    /// First-sector identifiers; sector N uses identifier + (N - 1), which relies on each
    /// per-sector identifier family being consecutive enum members. For example, sector 3 binds
    /// SectorCurrent1 + 2.
    /// </summary>
    private GameDataIdentifier sessionNumber = GameDataIdentifier.SectorCurrent1;
    private GameDataIdentifier sessionBest = GameDataIdentifier.SectorBest1;
    private GameDataIdentifier lastSector = GameDataIdentifier.SectorLast1;
    private GameDataIdentifier deltaColor = GameDataIdentifier.DeltaBestS1;
    private GameDataIdentifier invalidIcon = GameDataIdentifier.DeltaInvalidS1;
    
    [SerializeField] private GameObject dummyFiller;
    
    [SerializeField] private GameObject sectorTimePrefab;

    /// <summary>
    /// Rows in spawn order with the newest last, which CheckIfDuplicateTimes uses to keep the
    /// latest row per sector.
    /// </summary>
    [SerializeField] private List<SectorPrefabHandler> sectorTimesList;

    /// <summary>
    /// Sector count seen at the last spawn; it starts at 0, so the first Update spawns a row for
    /// the current sector.
    /// </summary>
    private float prevSectorCount;
    
    void Start()
    {
        var currentLap = GameDataMediator.GetGameDataFloat(currentSectorLap);
        // Rows for sectors already completed: a current count of 3 spawns S1 and S2 here, and
        // Update spawns S3 on its first frame.
        if (currentLap> 1)
        {
            for (int i = 1; i < currentLap; i++)
            {
                SpawnSectorTimer(i);
            }
        }
        CameraRenderer.SkipFrameForCamera(CameraRendererCameraIdentifier.RTTDisplay, 2);
    }

    void Update()
    {
        // Nothing changes while paused, so a count reached during a pause is only handled after it
        // resumes.
        if (GlobalData.ConnectionInfo == Assets.Race_Hub_Scripts.Services.SimData.ConnectionState.Paused)
        {
            return;
        }
        
        float currentSectorLapAmount = GameDataMediator.GetGameDataFloat(currentSectorLap);
        
        if(currentSectorLapAmount < prevSectorCount) //when we teleport back to start of lap during sector spawning.
        {
            UpdateSectorTimersData((int)currentSectorLapAmount);
            // Resetting to 0 makes the next check spawn a row for the current count at once; a
            // drop from 3 to 1 rebinds the rows and then spawns S1.
            prevSectorCount = 0;
        }
        if (currentSectorLapAmount > prevSectorCount)
        {
            RemoveDeltaSectorTimeData();
            // Only one row is spawned per rise, for the new count; a jump from 1 to 3 spawns S3
            // alone.
            SpawnSectorTimer((int)currentSectorLapAmount);
            DeleteRemovedSectorTimes();
            // Keeps the filler object first in the sibling order after each new row.
            dummyFiller.transform.SetAsFirstSibling();
            prevSectorCount = currentSectorLapAmount;
        }
        CheckSectorEmpty();
    }
    
    private void UpdateSectorTimersData(int sector)
    {
        for (int i = 0; i< sectorTimesList.Count; i++)
        {
            // If the bool of the first last-sector identifier is false, every row is destroyed and
            // the list emptied, which also ends the loop; otherwise each row's time and color are
            // rebound to its sector's last-lap value, e.g. row S2 to SectorLast1 + 1.
            if (!GameDataMediator.GetGameDataBool(lastSector))
            {
                foreach (var item in sectorTimesList.ToList())
                {
                    UnityEngine.Object.Destroy(item.gameObject);
                    sectorTimesList.Remove(item);
                }
            }
            else
            {
                sectorTimesList[i].sectorTime.ClearGameData();
                sectorTimesList[i].elementColor.ClearGameData();
                int sectorIndex = sectorTimesList[i].sectorNumber;
                sectorTimesList[i].sectorTime.AddGameData(lastSector + (sectorIndex -1));
                sectorTimesList[i].elementColor.AddGameData(lastSector + (sectorIndex-1));
            }
        }
    }
    
    private void CheckIfDuplicateTimes()
    {
        //this will take the latest timer of each sector. Should there be an instance of duplicate sector timers, then we will fetch the latest respawn. Latest respawn will be at the end of the list.
        HashSet<int> seenSectors= new HashSet<int>();
        List<SectorPrefabHandler> taggedForInclusion = new List<SectorPrefabHandler>();
        // Walking backwards means HashSet.Add succeeds for the last row of each sector number, so
        // those rows are the ones kept.
        for (int i = sectorTimesList.Count - 1; i >= 0; i--) {
            var item = sectorTimesList[i];
            if (seenSectors.Add(item.sectorNumber)) {
                taggedForInclusion.Add(item);
            }
        }
        
        //remove duplicate from list
        for (int i = 0; i < sectorTimesList.Count; i++) {
            var item = sectorTimesList[i];
            // Older rows stay in the list: only their delta bindings are cleared and their fade is
            // switched on.
            if (!taggedForInclusion.Contains(item))
            {
                SectorPrefabHandler sectorPrefabHandler = sectorTimesList[i];
                sectorPrefabHandler.sectorDelta.ClearGameData();
                sectorPrefabHandler.deltaElementColor.ClearGameData();
                sectorPrefabHandler.fadeScript.fadeActive = true;
            }
        }
    }
    
    private void DeleteRemovedSectorTimes()
    {
        if (sectorTimesList.Count > 5)
        {
            //we are crowding, remove latest item on the stack (top one)
            StartCoroutine(CO_DeleteRemovedSectorTimes(0));
        }
        // Duplicates are checked on every call, whether or not trimming started.
        CheckIfDuplicateTimes();
    }

    private IEnumerator CO_DeleteRemovedSectorTimes(int sectorTimeIndex)
    {
        // The row at index 0 is taken after the one-second wait, so it is whichever row is first
        // in the list at that time.
        yield return new WaitForSeconds(1);
        Destroy(sectorTimesList[sectorTimeIndex].gameObject);
        sectorTimesList.RemoveAt(sectorTimeIndex);
    }

    private void RemoveDeltaSectorTimeData()
    {
        // With one row or none, its delta stays bound; with more, every row's delta binding is
        // cleared before the new row spawns, so only the new row gets one.
        if (sectorTimesList.Count > 1)
        {
            foreach (var item in sectorTimesList.ToList())
            {
                item.sectorDelta.ClearGameData();
                item.deltaElementColor.ClearGameData();
            }
        }
    }

    private void SpawnSectorTimer(int sectorIndex)
    {
        var spawnedSectorTime = Instantiate(sectorTimePrefab, transform);
        SectorPrefabHandler sectorPrefabHandler = spawnedSectorTime.GetComponent<SectorPrefabHandler>();
        // Each binding picks the identifier for this sector; sectorIndex 2 binds sectorTime and
        // elementColor to SectorCurrent1 + 1 and sectorDelta to SectorBest1 + 1.
        sectorPrefabHandler.sectorTime.AddGameData((sessionNumber - 1) + sectorIndex);
        sectorPrefabHandler.sectorDelta.AddGameData((sessionBest -1) + sectorIndex);
        sectorPrefabHandler.elementColor.AddGameData((sessionNumber -1) + sectorIndex);
        sectorPrefabHandler.deltaElementColor.AddGameData((deltaColor -1) + sectorIndex);
        sectorPrefabHandler.invalidIcon.AddGameData((invalidIcon -1) + sectorIndex);
        sectorPrefabHandler.descriptor.text = "S" + sectorIndex;
        sectorPrefabHandler.sectorNumber = sectorIndex;
        sectorTimesList.Add(sectorPrefabHandler);
    }

    private void CheckSectorEmpty()
    {
        // Iterates a copy so rows can be removed from the list inside the loop.
        foreach (var prefab in sectorTimesList.ToList())
        {
            bool isEmpty = false;
            GameDataIdentifier currentIndex = GameDataIdentifier.Gear;
            var indexes = prefab.sectorTime.GetDataIdentifiers();
            foreach (var index in indexes)
            {
                // isEmpty and currentIndex end up holding the value and identifier of the last
                // bound identifier only; with none bound, currentIndex stays Gear and isEmpty
                // stays false.
                isEmpty = GameDataMediator.GetGameDataBool(currentIndex = index);
            }

            //if game has completed its first sector and has selected a different team member. Sector value will no longer be valid. and the only way to check this is by checking all.
            if (!currentIndex.ToString().Contains("SectorCurrent") && !isEmpty) 
            {
                //destroy this timer
                Destroy(prefab.gameObject);
                // A row is removed when its last identifier is not a SectorCurrent one, as after
                // UpdateSectorTimersData rebinds it to SectorLast, and that identifier's bool is
                // false.
                sectorTimesList.Remove(prefab);
            }
        }
    }
}
