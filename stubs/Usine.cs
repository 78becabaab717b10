// Stand-in for the game's own types (its main assembly, global namespace): a planet's factory with
// its entities, machines and logistics stations, and the planet blueprints. Plain data holders
// that the host fills; the blueprint is made from the factory's entities and saved as plain text.
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public class PlanetFactory
{
    public PlanetData planet;
    // Un emplacement est pris quand son id vaut son indice ; 0 ne sert jamais.
    public EntityData[] entityPool = new EntityData[1];
    public int entityCursor = 1;
    public FactorySystem factorySystem = new FactorySystem();
    public PlanetTransport transport = new PlanetTransport();
}

public struct EntityData
{
    public int id;
    public int protoId;
    public Vector3 pos;
    public int assemblerId;
    public int labId;
    public int fractionatorId;
    public int ejectorId;
    public int siloId;
}

public class FactorySystem
{
    public AssemblerComponent[] assemblerPool = new AssemblerComponent[1];
    public LabComponent[] labPool = new LabComponent[1];
}

public struct AssemblerComponent
{
    public int recipeId;
}

public struct LabComponent
{
    public int recipeId;
    public bool researchMode;
}

public class PlanetTransport
{
    public StationComponent[] stationPool = new StationComponent[1];
    public int stationCursor = 1;
}

public class StationComponent
{
    public int id;
    public int entityId;
    public bool isStellar;
    public bool isCollector;
    public bool isVeinCollector;
    public StationStore[] storage;
}

public struct StationStore
{
    public int itemId;
    public ELogisticStorage localLogic;
    public ELogisticStorage remoteLogic;
}

public enum ELogisticStorage
{
    None,
    Supply,
    Demand,
}

public class BlueprintBuilding
{
    public int itemId;
    public Vector3 pos;
}

public class BlueprintData
{
    public string shortDesc = "";
    public string desc = "";
    public BlueprintBuilding[] buildings = new BlueprintBuilding[0];

    public static BlueprintData CreateNew() => new BlueprintData();

    // Retire les bâtiments sans objet.
    public void CheckBuildingData() => buildings = buildings.Where(b => b != null && b.itemId > 0).ToArray();

    // Le plan en texte : titre, description, nombre de bâtiments puis un bâtiment par ligne.
    public bool SaveBlueprintData(string path, out Exception error)
    {
        error = null;
        var sb = new StringBuilder(shortDesc).Append('\n').Append(desc).Append('\n').Append(buildings.Length).Append(" buildings\n");
        foreach (var b in buildings)
        {
            sb.Append(b.itemId).Append(' ').Append(FormattableString.Invariant($"{b.pos.x:0.##} {b.pos.y:0.##} {b.pos.z:0.##}")).Append('\n');
        }
        try
        {
            File.WriteAllText(path, sb.ToString());
        }
        catch (Exception ex)
        {
            error = ex;
            return false;
        }
        return true;
    }
}

public static class BlueprintUtils
{
    // Met dans le plan les entités choisies de l'usine de la planète (leur objet et leur place).
    public static bool GenerateBlueprintData(BlueprintData bp, PlanetData planet, PlanetAuxData aux, int[] objIds, int objCount, float lonStart, object selection, bool withGhosts)
    {
        var pool = planet.factory.entityPool;
        bp.buildings = objIds.Take(objCount).Select(id => new BlueprintBuilding { itemId = pool[id].protoId, pos = pool[id].pos }).ToArray();
        return bp.buildings.Length > 0;
    }
}
