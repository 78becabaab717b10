// Stand-in for the game's own types (its main assembly, global namespace): the game's state, the
// galaxy, the planets and their surface, the player, the history and the proto tables. Plain data
// holders that the host fills; where the game computes, a plain stand-in works from the data held.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GameConfig
{
    public static string gameDocumentFolder;
    public static string blueprintFolder;
}

public static class GameMain
{
    public static string gameName;
    public static GameData data;
    public static GalaxyData galaxy;
    public static StarData localStar;
    public static PlanetData localPlanet;
    public static Player mainPlayer;
    public static GameHistoryData history;
    public static GameScenario gameScenario;
    // Horloge du jeu, en images (60 par seconde) : les délais des décorations s'y mesurent.
    public static long gameTick;
}

public class GameData
{
    public PlanetFactory[] factories = new PlanetFactory[0];
    public DysonSphere[] dysonSpheres = new DysonSphere[0];
}

public class GalaxyData
{
    public StarData[] stars = new StarData[0];
}

public class StarData
{
    public string displayName;
    public VectorLF3 uPosition;
    public PlanetData[] planets = new PlanetData[0];
}

public enum EPlanetType
{
    None,
    Desert,
    Ocean,
    Gas,
}

public class PlanetData
{
    public string displayName;
    public StarData star;
    public EPlanetType type;
    public float realRadius = 200f;
    public int waterItemId;
    public float waterHeight;
    public PlanetRawData data;
    public PlanetFactory factory;
    public PlanetAuxData aux;
    public PlanetPhysics physics;
}

// Les aides de construction et la physique de la planète : rien n'y est lu, seule leur présence compte.
public class PlanetAuxData
{
}

public class PlanetPhysics
{
}

// Le sol : une hauteur absolue (depuis le centre) par degré de latitude et de longitude, et ce
// que fondations et terrassement y ajoutent. Longitude 0 vers -z, l'est vers +x, le nord vers +y.
public class PlanetRawData
{
    public readonly float[] heights = new float[181 * 360];
    public readonly float[] modifications = new float[181 * 360];

    public static int Index(double lat, double lon) => ((int)Math.Round(lat) + 90) * 360 + (((int)Math.Round(lon)) % 360 + 360) % 360;

    private static int Index(Vector3 vpos)
    {
        Vector3 d = vpos.normalized;
        return Index(Math.Asin(Mathf.Clamp(d.y, -1f, 1f)) * 180.0 / Math.PI, Math.Atan2(d.x, -d.z) * 180.0 / Math.PI);
    }

    public float QueryHeight(Vector3 vpos) => heights[Index(vpos)];

    public float QueryModifiedHeight(Vector3 vpos) => heights[Index(vpos)] + modifications[Index(vpos)];
}

public struct VectorLF3
{
    public double x, y, z;

    public VectorLF3(double x, double y, double z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static VectorLF3 operator -(VectorLF3 a, VectorLF3 b) => new VectorLF3(a.x - b.x, a.y - b.y, a.z - b.z);

    public double magnitude => Math.Sqrt(x * x + y * y + z * z);
}

public class Player
{
    public VectorLF3 uPosition;
    public PlayerNavigation navigation = new PlayerNavigation();
}

public class PlayerNavigation
{
    public int indicatorDoodadObjId;
}

public class GameHistoryData
{
    public readonly HashSet<int> featureKeys = new HashSet<int>();

    public bool HasFeatureKey(int key) => featureKeys.Contains(key);
}

public class Proto
{
    public int ID;
    public string name;
}

public class ItemProto : Proto
{
}

public class RecipeProto : Proto
{
}

public class VegeProto : Proto
{
}

public class DoodadProto : Proto
{
    public int[] DecorationVegeIds;
    public int[] DecorationCounts;
    public long DecorationCoolDown;
}

public class ProtoSet<T> where T : Proto
{
    public T[] dataArray = new T[0];

    public T Select(int id) => Array.Find(dataArray, x => x != null && x.ID == id);
}

public static class LDB
{
    public static ProtoSet<ItemProto> items = new ProtoSet<ItemProto>();
    public static ProtoSet<RecipeProto> recipes = new ProtoSet<RecipeProto>();
    public static ProtoSet<VegeProto> veges = new ProtoSet<VegeProto>();
    public static ProtoSet<DoodadProto> doodads = new ProtoSet<DoodadProto>();
}
