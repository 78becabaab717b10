// Stand-in for the game's own types (its main assembly, global namespace): the scenario's doodad
// manager with the cosmic messages, the communicator and the other space objects. Plain data
// holders that the host fills; a decoration is collected when its proto gives one and its
// cooldown, started by the last collection, is over.
using System;
using System.Collections.Generic;

public class GameScenario
{
    public DoodadManager doodadManager;
}

public class DoodadData
{
    public int objId;
    public int protoId;
    public int cosmicMsgProtoId;
    public VectorLF3 uPosition;
    public StarData nearStar;
}

public class DoodadManager
{
    public DoodadData[] messages = new DoodadData[0];
    public DoodadData dfCommunicator;
    public DoodadData[] doodads = new DoodadData[0];

    // objId -> image de la dernière récolte.
    private readonly Dictionary<int, long> recoltes = new Dictionary<int, long>();

    public bool HasDecorationConfig(DoodadData d)
    {
        var p = LDB.doodads.Select(d.protoId);
        return p != null && p.DecorationVegeIds != null && p.DecorationVegeIds.Length > 0;
    }

    public long GetDecorationCooldownRemainingTicks(DoodadData d)
    {
        long derniere;
        if (!HasDecorationConfig(d) || !recoltes.TryGetValue(d.objId, out derniere))
        {
            return 0;
        }
        return Math.Max(0, derniere + LDB.doodads.Select(d.protoId).DecorationCoolDown - GameMain.gameTick);
    }

    public bool TryCollectDecoration(DoodadData d, bool fromAfar)
    {
        if (!HasDecorationConfig(d) || GetDecorationCooldownRemainingTicks(d) > 0)
        {
            return false;
        }
        recoltes[d.objId] = GameMain.gameTick;
        return true;
    }
}
