/*
 * Marks a game data identifier as belonging to one of three sector groups (current, last, best),
 * each a list of sector identifiers 1 to 15. The lists live on the singleton instance, and the
 * static query methods read them through Instance, so an instance must be reachable when they are
 * called. Each query scans its list linearly and answers true on the first equal entry. Because
 * the lists are serialized fields, values saved on the component in the Unity Inspector replace
 * the defaults written here.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using ServicesAndManagers;
using UnityEngine;
using GameDataWrapper = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;

public class GameDataEnumGroupUtil : SingletonMonoBehaviour<GameDataEnumGroupUtil>
{
    /// <summary>
    /// Default members of the current-sector group, used when no saved value replaces it;
    /// IsIdentifierSectorCurrent answers from this list only.
    /// </summary>
    [SerializeField]
    private List<GameDataWrapper.GameDataIdentifier> groupSectorCurrent = new List<GameDataWrapper.GameDataIdentifier>()
    {
        GameDataWrapper.GameDataIdentifier.SectorCurrent1,
        GameDataWrapper.GameDataIdentifier.SectorCurrent2,
        GameDataWrapper.GameDataIdentifier.SectorCurrent3,
        GameDataWrapper.GameDataIdentifier.SectorCurrent4,
        GameDataWrapper.GameDataIdentifier.SectorCurrent5,
        GameDataWrapper.GameDataIdentifier.SectorCurrent6,
        GameDataWrapper.GameDataIdentifier.SectorCurrent7,
        GameDataWrapper.GameDataIdentifier.SectorCurrent8,
        GameDataWrapper.GameDataIdentifier.SectorCurrent9,
        GameDataWrapper.GameDataIdentifier.SectorCurrent10,
        GameDataWrapper.GameDataIdentifier.SectorCurrent11,
        GameDataWrapper.GameDataIdentifier.SectorCurrent12,
        GameDataWrapper.GameDataIdentifier.SectorCurrent13,
        GameDataWrapper.GameDataIdentifier.SectorCurrent14,
        GameDataWrapper.GameDataIdentifier.SectorCurrent15,
    };
        
        
    /// <summary>
    /// Last-sector group, consulted only by IsIdentifierSectorLast.
    /// </summary>
    [SerializeField]
    private List<GameDataWrapper.GameDataIdentifier> groupSectorLast = new List<GameDataWrapper.GameDataIdentifier>()
    {
        GameDataWrapper.GameDataIdentifier.SectorLast1,
        GameDataWrapper.GameDataIdentifier.SectorLast2,
        GameDataWrapper.GameDataIdentifier.SectorLast3,
        GameDataWrapper.GameDataIdentifier.SectorLast4,
        GameDataWrapper.GameDataIdentifier.SectorLast5,
        GameDataWrapper.GameDataIdentifier.SectorLast6,
        GameDataWrapper.GameDataIdentifier.SectorLast7,
        GameDataWrapper.GameDataIdentifier.SectorLast8,
        GameDataWrapper.GameDataIdentifier.SectorLast9,
        GameDataWrapper.GameDataIdentifier.SectorLast10,
        GameDataWrapper.GameDataIdentifier.SectorLast11,
        GameDataWrapper.GameDataIdentifier.SectorLast12,
        GameDataWrapper.GameDataIdentifier.SectorLast13,
        GameDataWrapper.GameDataIdentifier.SectorLast14,
        GameDataWrapper.GameDataIdentifier.SectorLast15,
    };
        
    /// <summary>
    /// Best-sector group, consulted only by IsIdentifierSectorBest.
    /// </summary>
    [SerializeField]
    private List<GameDataWrapper.GameDataIdentifier> groupSectorBest = new List<GameDataWrapper.GameDataIdentifier>()
    {
        GameDataWrapper.GameDataIdentifier.SectorBest1,
        GameDataWrapper.GameDataIdentifier.SectorBest2,
        GameDataWrapper.GameDataIdentifier.SectorBest3,
        GameDataWrapper.GameDataIdentifier.SectorBest4,
        GameDataWrapper.GameDataIdentifier.SectorBest5,
        GameDataWrapper.GameDataIdentifier.SectorBest6,
        GameDataWrapper.GameDataIdentifier.SectorBest7,
        GameDataWrapper.GameDataIdentifier.SectorBest8,
        GameDataWrapper.GameDataIdentifier.SectorBest9,
        GameDataWrapper.GameDataIdentifier.SectorBest10,
        GameDataWrapper.GameDataIdentifier.SectorBest11,
        GameDataWrapper.GameDataIdentifier.SectorBest12,
        GameDataWrapper.GameDataIdentifier.SectorBest13,
        GameDataWrapper.GameDataIdentifier.SectorBest14,
        GameDataWrapper.GameDataIdentifier.SectorBest15,
    };


    /// <summary>
    /// With the default lists, SectorCurrent3 gives true, while SectorLast3 gives false here
    /// because it sits only in the last-sector group.
    /// </summary>
    public static bool IsIdentifierSectorCurrent(GameDataWrapper.GameDataIdentifier identifier)
    {
        return CheckListAgainstIdentifier(Instance.groupSectorCurrent, identifier);
    }

    public static bool IsIdentifierSectorLast(GameDataWrapper.GameDataIdentifier identifier)
    {
        return CheckListAgainstIdentifier(Instance.groupSectorLast, identifier);
    }

    public static bool IsIdentifierSectorBest(GameDataWrapper.GameDataIdentifier identifier)
    {
        return CheckListAgainstIdentifier(Instance.groupSectorBest, identifier);
    }

    /// <summary>
    /// Compares the identifier with each entry in order and stops at the first match; an empty list
    /// yields false, and duplicate entries or reordering do not change the answer.
    /// </summary>
    private static bool CheckListAgainstIdentifier(List<GameDataWrapper.GameDataIdentifier> group, GameDataWrapper.GameDataIdentifier identifier)
    {
        foreach (GameDataWrapper.GameDataIdentifier gameDataIdentifier in group)
        {
            if (identifier.Equals(gameDataIdentifier))
            {
                return true;
            }
        }
        return false;
    }
}
