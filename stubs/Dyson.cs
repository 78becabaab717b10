// Stand-in for the game's own types (its main assembly, global namespace): the Dyson spheres with
// their swarm and layers of nodes, frames and shells, and the Dyson blueprint. Plain data holders
// that the host fills; the blueprint code is made from the sphere's layers.
using System;
using System.Linq;
using System.Text;

public class DysonSphere
{
    public StarData starData;
    public DysonSwarm swarm;
    public int layerCount;
    // Indexé par l'id de la couche ; 0 ne sert jamais.
    public DysonSphereLayer[] layersIdBased = new DysonSphereLayer[11];
}

public class DysonSwarm
{
    public SailOrbit[] orbits = new SailOrbit[1];
    public int orbitCursor = 1;
    public int sailCursor;
    public int sailRecycleCursor;
}

public struct SailOrbit
{
    public int id;
}

public class DysonSphereLayer
{
    public int id;
    public float orbitRadius;
    public DysonNode[] nodePool = new DysonNode[1];
    public int nodeCursor = 1;
    public DysonFrame[] framePool = new DysonFrame[1];
    public int frameCursor = 1;
    public DysonShell[] shellPool = new DysonShell[1];
    public int shellCursor = 1;
}

public class DysonNode
{
    public int id;
    public int sp;
    public int spMax;
}

public class DysonFrame
{
    public int id;
    public int spA;
    public int spB;
    public int spMax;
}

public class DysonShell
{
    public int id;
    public int[] nodecps;
    public int vertexCount;
    public int cpPerVertex;
}

public enum EDysonBlueprintType
{
    None,
    DysonSphere,
}

public class DysonBlueprintData
{
    private string code;

    public static DysonBlueprintData CreateNew() => new DysonBlueprintData();

    // Le code : le type, puis pour chaque couche (ou la seule demandée) son id, son rayon et ses nœuds, cadres et coques.
    public bool GenerateBlueprintCode(EDysonBlueprintType type, DysonSphere sphere, DysonSphereLayer layer)
    {
        var couches = layer != null ? new[] { layer } : sphere.layersIdBased.Where(c => c != null && c.id > 0).ToArray();
        if (couches.Length == 0)
        {
            return false;
        }
        code = type + ";" + sphere.starData.displayName + string.Concat(couches.Select(c => FormattableString.Invariant(
            $";{c.id},{c.orbitRadius},{c.nodePool.Count(n => n != null && n.id > 0)},{c.framePool.Count(f => f != null && f.id > 0)},{c.shellPool.Count(s => s != null && s.id > 0)}")));
        return true;
    }

    public string ToBase64String() => Convert.ToBase64String(Encoding.UTF8.GetBytes(code ?? ""));

    public void Free() => code = null;
}
