// La part du jeu dans l'hôte d'exemple : les dossiers du jeu et de BepInEx sous un dossier donné,
// et une petite partie chargée, faite avec les doublures de stubs/.
using System;
using System.IO;
using UnityEngine;

namespace Exemple
{
    public static class Monde
    {
        /// <summary>
        /// Each table and pool is assigned anew, so a second call rebuilds everything, harvest
        /// records included. GameMain.data is set last because JarvisApi.EnPartie and Usines read
        /// only it, so the game counts as loaded once all else is in place.
        /// </summary>
        public static void Construire(string dossier)
        {
            // The blueprint folder is derived from this one, so this line must come first;
            // JarvisApi.DossierHistorique also builds its folder under it.
            GameConfig.gameDocumentFolder = Path.Combine(dossier, "Documents", "Dyson Sphere Program");
            GameConfig.blueprintFolder = Path.Combine(GameConfig.gameDocumentFolder, "Blueprint");
            BepInEx.Paths.BepInExRootPath = Path.Combine(dossier, "BepInEx");
            Directory.CreateDirectory(GameConfig.gameDocumentFolder);
            Directory.CreateDirectory(BepInEx.Paths.BepInExRootPath);

            // These IDs are the ones used below: 1000 as the ocean planet's water, 1001 and 1201
            // in station stores, and the rest as building protos. JarvisApi.NomObjet gives "#<id>"
            // for any other.
            LDB.items.dataArray = new[]
            {
                Item(1000, "Eau"), Item(1001, "Minerai de fer"), Item(1201, "Engrenage"), Item(2103, "Station logistique planétaire"),
                Item(2104, "Station logistique interstellaire"), Item(2303, "Assembleur"), Item(2901, "Laboratoire"),
            };
            LDB.recipes.dataArray = new[] { new RecipeProto { ID = 5, name = "Engrenage" } };
            LDB.veges.dataArray = new[] { new VegeProto { ID = 100, name = "Débris" } };
            // Only protos 20 and 30 list decoration veges, so only the communicator and objects 4
            // and 5 pass HasDecorationConfig. At 60 ticks a second, 216000 ticks is one hour.
            LDB.doodads.dataArray = new[]
            {
                new DoodadProto { ID = 10, name = "Message cosmique" },
                new DoodadProto { ID = 20, name = "Communicateur", DecorationVegeIds = new[] { 100 }, DecorationCounts = new[] { 1 }, DecorationCoolDown = 216000 },
                new DoodadProto { ID = 30, name = "Épave de vaisseau", DecorationVegeIds = new[] { 100, 101 }, DecorationCounts = new[] { 3 }, DecorationCoolDown = 432000 },
                new DoodadProto { ID = 31, name = "Astéroïde creux" },
            };

            // Une étoile, la planète rocheuse où est le joueur, une lune rocheuse et une géante gazeuse.
            var alpha = new StarData { displayName = "Alpha", uPosition = new VectorLF3(0, 0, 0) };
            // Heights stay within 4 of the radius 200: latitude 30, longitude 0 gives
            // sin(90°)·cos(0°) = 1, so 204.
            var terre = Planete(alpha, "Terre Rouge", EPlanetType.Ocean, 200f, (lat, lon) => 4 * Math.Sin(lat * 3 * Math.PI / 180) * Math.Cos(lon * 2 * Math.PI / 180));
            terre.waterItemId = 1000;
            var lune = Planete(alpha, "Lune Grise", EPlanetType.Desert, 100f, (lat, lon) => 2 * Math.Cos(lat * Math.PI / 180));
            var geante = Planete(alpha, "Géante", EPlanetType.Gas, 400f, (lat, lon) => 0);
            alpha.planets = new[] { terre, lune, geante };
            // Des fondations posées autour de la station interstellaire : le sol y est à 0,5 m.
            for (int lat = -30; lat <= 30; lat++)
            {
                for (int lon = -30; lon <= 30; lon++)
                {
                    // Index wraps negative longitudes, so -30 lands in column 330; the square
                    // covers 61 × 61 = 3721 cells.
                    int i = PlanetRawData.Index(lat, lon);
                    // The modification is the gap to 200.5, so QueryModifiedHeight gives about
                    // 200.5 across the square whatever the relief, while QueryHeight keeps the raw
                    // relief.
                    terre.data.modifications[i] = 200.5f - terre.data.heights[i];
                }
            }

            // L'usine : deux stations, des assembleurs autour, un labo, et un assembleur isolé.
            var usine = new PlanetFactory { planet = terre };
            terre.factory = usine;
            terre.aux = new PlanetAuxData();
            terre.physics = new PlanetPhysics();
            // Entity and station IDs both start at 1 in call order: the stations are entities 1
            // and 2, the assemblers entities 3 to 6 with assembler IDs 1 to 4, and the lab entity
            // 7. Only the assembler at (-60, 90) and the lab at latitude 32 stand off the
            // foundations.
            Station(usine, 2104, 0, 0, true, new StationStore { itemId = 1001, localLogic = ELogisticStorage.Supply, remoteLogic = ELogisticStorage.Demand },
                new StationStore { itemId = 1201 });
            Station(usine, 2103, 30, 0, false, new StationStore { itemId = 1201, localLogic = ELogisticStorage.Demand });
            Assembleur(usine, 2, 0, 5);
            Assembleur(usine, 0, 3, 5);
            Assembleur(usine, 20, 0, 0);
            Assembleur(usine, -60, 90, 5);
            int labo = Entite(usine, 2901, 32, 0);
            usine.entityPool[labo].labId = 1;
            usine.factorySystem.labPool = new[] { new LabComponent(), new LabComponent { researchMode = true } };

            // Une sphère de Dyson d'une couche (deux nœuds, un cadre, une coque) et un essaim.
            var couche = new DysonSphereLayer { id = 1, orbitRadius = 8000f, nodeCursor = 3, frameCursor = 2, shellCursor = 2 };
            couche.nodePool = new[] { null, new DysonNode { id = 1, sp = 30, spMax = 60 }, new DysonNode { id = 2, sp = 60, spMax = 60 } };
            couche.framePool = new[] { null, new DysonFrame { id = 1, spA = 10, spB = 10, spMax = 40 } };
            couche.shellPool = new[] { null, new DysonShell { id = 1, nodecps = new[] { 5, 5 }, vertexCount = 10, cpPerVertex = 2 } };
            var sphere = new DysonSphere { starData = alpha, layerCount = 1 };
            // The layer is stored at its own id, and layerCount must be kept in step by hand. A
            // sphere blueprint with no layer given yields "DysonSphere;Alpha;1,8000,2,1,1": two
            // nodes, one frame, one shell.
            sphere.layersIdBased[1] = couche;
            sphere.swarm = new DysonSwarm { orbits = new[] { new SailOrbit(), new SailOrbit { id = 1 } }, orbitCursor = 2, sailCursor = 100, sailRecycleCursor = 20 };

            // L'espace : deux messages cosmiques (le premier détecté), le communicateur et des objets.
            var dm = new DoodadManager();
            dm.messages = new[]
            {
                new DoodadData { objId = 1, protoId = 10, cosmicMsgProtoId = 1, nearStar = alpha, uPosition = new VectorLF3(80000, 0, 0) },
                new DoodadData { objId = 2, protoId = 10, cosmicMsgProtoId = 2, uPosition = new VectorLF3(4800000, 0, 0) },
            };
            // The player sits at (40000, 0, 0). From there message 1 is 40000 away and message 2
            // is 4760000. The communicator is about 126491 away, and objects 4, 5 and 6 are
            // 400000, 50000 and about 203961.
            dm.dfCommunicator = new DoodadData { objId = 3, protoId = 20, nearStar = alpha, uPosition = new VectorLF3(0, 120000, 0) };
            dm.doodads = new[]
            {
                new DoodadData { objId = 4, protoId = 30, nearStar = alpha, uPosition = new VectorLF3(40000, 0, 400000) },
                new DoodadData { objId = 5, protoId = 30, nearStar = alpha, uPosition = new VectorLF3(40000, 50000, 0) },
                new DoodadData { objId = 6, protoId = 31, nearStar = alpha, uPosition = new VectorLF3(0, 0, -200000) },
            };
            var histoire = new GameHistoryData();
            histoire.featureKeys.Add(3500001);

            GameMain.gameName = "Essai";
            GameMain.galaxy = new GalaxyData { stars = new[] { alpha } };
            GameMain.localStar = alpha;
            GameMain.localPlanet = terre;
            GameMain.mainPlayer = new Player { uPosition = new VectorLF3(40000, 0, 0) };
            GameMain.history = histoire;
            GameMain.gameScenario = new GameScenario { doodadManager = dm };
            // At tick 0 with no harvest yet, the first TryCollectDecoration on the communicator
            // succeeds and records 0. A second one while the clock stays 0 finds 216000 ticks left
            // and fails.
            GameMain.gameTick = 0;
            GameMain.data = new GameData { factories = new[] { usine, null }, dysonSpheres = new[] { sphere } };
        }

        private static ItemProto Item(int id, string nom) => new ItemProto { ID = id, name = nom };

        /// <summary>
        /// Fills all 181 × 360 whole-degree cells with absolute heights (radius plus relief);
        /// modifications stay 0.
        /// </summary>
        private static PlanetData Planete(StarData etoile, string nom, EPlanetType type, float rayon, Func<int, int, double> relief)
        {
            var p = new PlanetData { displayName = nom, star = etoile, type = type, realRadius = rayon, data = new PlanetRawData() };
            for (int lat = -90; lat <= 90; lat++)
            {
                for (int lon = 0; lon < 360; lon++)
                {
                    p.data.heights[PlanetRawData.Index(lat, lon)] = rayon + (float)relief(lat, lon);
                }
            }
            return p;
        }

        // Même repère que le relief du plug-in : longitude 0 vers -z, l'est vers +x, le nord vers +y.
        private static Vector3 Position(PlanetData p, double lat, double lon)
        {
            double a = lat * Math.PI / 180, o = lon * Math.PI / 180;
            // The point lies on the sphere of realRadius, not at ground height: latitude 0,
            // longitude 0 on the red planet gives (0, 0, -200). PlanetRawData's private Index
            // reverses this mapping.
            return new Vector3((float)(Math.Cos(a) * Math.Sin(o)), (float)Math.Sin(a), (float)(-Math.Cos(a) * Math.Cos(o))) * p.realRadius;
        }

        private static int Entite(PlanetFactory usine, int objet, double lat, double lon)
        {
            // The ID is the old cursor and the pool grows to the new one, so each ID equals its
            // index; the first call gives ID 1 in a pool of length 2.
            int id = usine.entityCursor++;
            Array.Resize(ref usine.entityPool, usine.entityCursor);
            usine.entityPool[id] = new EntityData { id = id, protoId = objet, pos = Position(usine.planet, lat, lon) };
            return id;
        }

        private static void Assembleur(PlanetFactory usine, double lat, double lon, int recette)
        {
            int e = Entite(usine, 2303, lat, lon);
            var pool = usine.factorySystem.assemblerPool;
            // Array.Resize replaces only the local reference, so the new array must be written
            // back to the factory system.
            Array.Resize(ref pool, pool.Length + 1);
            pool[pool.Length - 1].recipeId = recette;
            usine.factorySystem.assemblerPool = pool;
            usine.entityPool[e].assemblerId = pool.Length - 1;
        }

        private static void Station(PlanetFactory usine, int objet, double lat, double lon, bool interstellaire, params StationStore[] stock)
        {
            var t = usine.transport;
            int id = t.stationCursor++;
            // t is the factory's transport object, so resizing its field needs no write-back,
            // unlike in Assembleur.
            Array.Resize(ref t.stationPool, t.stationCursor);
            t.stationPool[id] = new StationComponent { id = id, entityId = Entite(usine, objet, lat, lon), isStellar = interstellaire, storage = stock };
        }
    }
}
