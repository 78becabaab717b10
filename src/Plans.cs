/*
 * Writes a set of text files for an assistant into a per-game folder under the game's blueprint
 * folder, and returns a short French report of what was written. Faire is the entry point: it
 * creates the folder, then, depending on the requested part, runs up to four writers. They save a
 * blueprint of the planet the player stands on, a height grid for the other non-gas planets of the
 * same star, the Dyson spheres' blueprints with per-layer state, and one sheet per factory planet.
 * Each writer takes the folder from Faire and returns one summary line, so they share no state and
 * their order only affects the report. The height-grid writer is shared: the planet plan appends
 * the current planet's grid too.
 */
using BepInEx;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using JarvisDSP;
namespace JarvisCortex
{
    /// <summary>
    /// All state is read from GameMain and the factory pools at call time; the class keeps no
    /// fields of its own.
    /// </summary>
    static class Plans
    {
        static string N(double v) => JarvisApi.Nombre(v);
        static string NomObjet(int id) => JarvisApi.NomObjet(id);
        static IEnumerable<PlanetFactory> Usines(string tout) => JarvisApi.Usines();

        /// <summary>
        /// Builds &lt;blueprint folder&gt;/99 IA/&lt;game name&gt;, using "sans nom" when the game
        /// has no name, and passes that name through NomFichier so it is a valid folder name.
        /// </summary>
        static string DossierPlans()
        {
            var nom = string.IsNullOrEmpty(GameMain.gameName) ? "sans nom" : GameMain.gameName;
            return Path.Combine(Path.Combine(GameConfig.blueprintFolder, "99 IA"), NomFichier(nom));
        }

        /// <summary>
        /// Replaces every character the system forbids in file names by an underscore, then trims
        /// surrounding spaces; e.g. "A/B " becomes "A_B".
        /// </summary>
        static string NomFichier(string s)
        {
            foreach (var c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
            return s.Trim();
        }

        /// <summary>
        /// quoi selects the part. An empty string runs all four writers, "planete" runs the planet
        /// plan plus the neighbours' relief, "relief" only the neighbours' relief, and "spheres"
        /// and "fiches" their own writer. Any other value returns just the header line.
        /// </summary>
        internal static string Faire(string quoi)
        {
            var dossier = DossierPlans();
            // Every writer saves into this folder, so it must exist first; files from an earlier
            // run with the same names are replaced.
            Directory.CreateDirectory(dossier);
            var résultat = new StringBuilder("PLANS POUR CLAUDE : " + dossier + "\n");
            if (quoi == "" || quoi == "planete") résultat.Append(PlanPlanete(dossier)).Append('\n');
            if (quoi == "" || quoi == "planete" || quoi == "relief")
            {
                var plCourante = GameMain.localPlanet;
                // Off any planet, the local star is used instead, so the neighbours' relief is
                // still written while in space near a star.
                var stellaire = plCourante != null ? plCourante.star : GameMain.localStar;
                // The current planet is skipped here because PlanPlanete appends its own relief,
                // and planets whose surface data is not loaded are skipped because no height could
                // be read.
                if (stellaire != null) foreach (var p in stellaire.planets)
                    if (p != null && p != plCourante && p.data != null && p.type != EPlanetType.Gas) // pas les géantes gazeuses
                        résultat.Append(Relief(p, dossier)).Append('\n');
            }
            if (quoi == "" || quoi == "spheres") résultat.Append(PlansSpheres(dossier));
            if (quoi == "" || quoi == "fiches") résultat.Append(FichesImplantation(dossier));
            return résultat.ToString();
        }

        // === PLAN DE LA PLANÈTE POSÉE ===
        static string PlanPlanete(string dossier)
        {
            var p = GameMain.localPlanet;
            // Without a factory, aux or physics there is nothing the blueprint generator can read,
            // so nothing is written, not even the relief.
            if (p == null || p.factory == null || p.aux == null || p.physics == null) return "Plan du jeu : impossible ici. Il faut être posé sur une planète qui a des bâtiments.";
            var usine = p.factory;
            var ids = new List<int>();
            // Slot 0 is never used and a slot whose id differs from its index is free, so only
            // live entities below entityCursor are collected.
            for (int i = 1; i < usine.entityCursor; i++) if (usine.entityPool[i].id == i) ids.Add(i);
            // With no buildings the terrain is still worth having, so only the relief is written.
            if (ids.Count == 0) return "Plan du jeu : aucun bâtiment sur " + p.displayName + ".\n" + Relief(p, dossier);
            var t0 = DateTime.Now;
            var bp = BlueprintData.CreateNew();
            BlueprintUtils.GenerateBlueprintData(bp, p, p.aux, ids.ToArray(), ids.Count, 0f, null, false);
            bp.CheckBuildingData();
            bp.shortDesc = p.displayName;
            // The description carries the building count and a timestamp so the file explains
            // itself when opened alone.
            bp.desc = "Toute la planète " + p.displayName + " (partie " + GameMain.gameName + "), " + ids.Count + " bâtiments. Fait par Jarvis pour l'IA le " + DateTime.Now.ToString("yyyy-MM-dd HH:mm") + ".";
            var chemin = Path.Combine(dossier, NomFichier(p.displayName) + ".txt");
            // On failure the error message is reported, or "inconnu" when none is given, and the
            // relief step is not reached.
            if (!bp.SaveBlueprintData(chemin, out var err)) return "Plan du jeu : échec de l'enregistrement (" + (err == null ? "inconnu" : err.Message) + ").";
            // ms covers blueprint generation and saving, measured from just before the blueprint
            // is created.
            var ms = (int)(DateTime.Now - t0).TotalMilliseconds;

            // Both the entity count and the blueprint's building count are shown, so any gap
            // between them is visible.
            return "Plan du jeu : " + p.displayName + ", " + ids.Count + " bâtiments, " + bp.buildings.Length + " dans le plan, " + ms + " ms -> " + Path.GetFileName(chemin) + "\n" + Relief(p, dossier);
        }

        // === RELIEF : la hauteur du sol tous les 4° de latitude et de longitude ===
        static string Relief(PlanetData p, string dossier)
        {
            // Without surface data no height can be queried.
            if (p.data == null) return "Relief de " + p.displayName + " : données du sol absentes.";
            // niveau is the absolute radius of the liquid surface, compared below with absolute
            // heights; a waterItemId of 0 means no liquid.
            bool aLiquide = p.waterItemId != 0; float niveau = p.realRadius + p.waterHeight;
            var txt = new StringBuilder("RELIEF de " + p.displayName + " : rayon " + N(p.realRadius) + " m, " + (aLiquide ? "liquide « " + NomObjet(p.waterItemId) + " », niveau " + p.waterHeight.ToString("0.#") + " m" : "sans liquide") + "\n"
                + "Hauteur du sol en mètres (fondations comprises), une ligne par latitude (de 88° N à 88° S, tous les 4°), une valeur par longitude (de 180° O à 176° E, tous les 4°). ~ = sous le liquide.\n");
            float min = float.MaxValue, max = float.MinValue; double somme = 0; int n = 0, dessous = 0, modifies = 0;
            // Latitudes from 88 down to -88 in steps of 4 give 45 rows, and longitudes from -180
            // to 176 give 90 values per row, so n always ends at 4050.
            for (int lat = 88; lat >= -88; lat -= 4)
            {
                txt.Append(lat >= 0 ? lat + "N" : -lat + "S").Append(" :");
                for (int lon = -180; lon < 180; lon += 4)
                {
                    double a = lat * Math.PI / 180, o = lon * Math.PI / 180;
                    // Turns latitude and longitude into a unit direction with y pointing north and
                    // longitude 0 along -z, east towards +x; e.g. lat 0, lon 90 gives (1, 0, 0).
                    // LatLong below inverts the same convention.
                    Vector3 d = new Vector3((float)(Math.Cos(a) * Math.Sin(o)), (float)Math.Sin(a), (float)(-Math.Cos(a) * Math.Cos(o)));
                    float h = p.data.QueryModifiedHeight(d * p.realRadius);
                    // The modified height is the one written; a difference of more than 0.05 m
                    // from the plain height counts the point as modified.
                    if (Math.Abs(h - p.data.QueryHeight(d * p.realRadius)) > 0.05f) modifies++; // fondation ou trou de la Nuée
                    bool sous = aLiquide && h < niveau;
                    // Heights are written relative to the planet radius; e.g. h = 200.4 on a
                    // planet of radius 200 writes 0.4.
                    float rapporte = h - p.realRadius;
                    // InvariantCulture keeps a decimal point so values split cleanly on spaces;
                    // the summary figures use the current culture instead.
                    txt.Append(' ').Append(sous ? "~" : "").Append(rapporte.ToString("0.#", CultureInfo.InvariantCulture));
                    min = Math.Min(min, rapporte); max = Math.Max(max, rapporte); somme += rapporte; n++; if (sous) dessous++;
                }
                txt.Append('\n');
            }
            // The summary is inserted before the header because its figures are only known after
            // the loop. Percentages use integer division and round down; e.g. 1000 points under
            // liquid out of 4050 gives 24 %.
            txt.Insert(0, "Résumé : sol de " + min.ToString("0.#") + " à " + max.ToString("0.#") + " m, moyenne " + (somme / n).ToString("0.#") + " m, " + (100 * dessous / n) + " % sous le liquide, " + (100 * modifies / n) + " % modifié (fondations, terrassement ou trous de la Nuée)\n");
            // Written as UTF-8 with a byte order mark, replacing any earlier file of the same
            // name.
            File.WriteAllText(Path.Combine(dossier, "Relief - " + NomFichier(p.displayName) + ".txt"), txt.ToString(), new UTF8Encoding(true));
            return "Relief de " + p.displayName + " : sol de " + Math.Round(min) + " à " + Math.Round(max) + " m, " + (100 * dessous / n) + " % sous le liquide, " + (100 * modifies / n) + " % modifié -> Relief - " + NomFichier(p.displayName) + ".txt";
        }

        // === PLAN DES SPHÈRES : les Dyson posés, en plans ouvrables dans le jeu + état par couche ===
        static string PlansSpheres(string dossier)
        {
            var état = new StringBuilder("SPHÈRES DE DYSON, partie " + GameMain.gameName + " (" + DateTime.Now.ToString("yyyy-MM-dd HH:mm") + ")\n");
            int n = 0;
            foreach (var sphère in GameMain.data.dysonSpheres)
            {
                if (sphère == null || sphère.starData == null) continue;
                // Counts the orbit slots in use, those with an id above 0, up to orbitCursor.
                var voiles = sphère.swarm == null ? 0 : sphère.swarm.orbits.Take(sphère.swarm.orbitCursor).Count(o => o.id > 0);
                // Stars with neither layers nor sail orbits are left out of the report and of the
                // count n.
                if (sphère.layerCount == 0 && voiles == 0) continue;
                n++;
                string nom = sphère.starData.displayName;
                // Sails in flight are approximated as sailCursor minus sailRecycleCursor, hence
                // "environ".
                état.Append("\n== ").Append(nom).Append(" : ").Append(sphère.layerCount).Append(" couche(s), ").Append(voiles).Append(" orbite(s) de voiles, ").Append(sphère.swarm == null ? 0 : sphère.swarm.sailCursor - sphère.swarm.sailRecycleCursor).Append(" voiles en vol (environ)\n");
                foreach (var couche in sphère.layersIdBased)
                {
                    if (couche == null || couche.id == 0) continue;
                    long spN = 0, spNMax = 0, spC = 0, spCMax = 0, cellules = 0, cellulesMax = 0;
                    int nNœuds = 0, nCad = 0, nCoq = 0;
                    // Each pool is scanned from slot 1 up to its cursor, keeping only slots whose
                    // id equals the index, and sums current structure points against their
                    // maximum.
                    for (int i = 1; i < couche.nodeCursor; i++) { var nd = couche.nodePool[i]; if (nd != null && nd.id == i) { nNœuds++; spN += nd.sp; spNMax += nd.spMax; } }
                    // A frame has two halves, spA and spB, so its maximum counts spMax twice.
                    for (int i = 1; i < couche.frameCursor; i++) { var fr = couche.framePool[i]; if (fr != null && fr.id == i) { nCad++; spC += fr.spA + fr.spB; spCMax += 2L * fr.spMax; } }
                    // Placed cells are summed from nodecps; the maximum is vertexCount times
                    // cpPerVertex, multiplied in long so large shells cannot overflow.
                    for (int i = 1; i < couche.shellCursor; i++) { var co = couche.shellPool[i]; if (co != null && co.id == i) { nCoq++; if (co.nodecps != null) foreach (int c in co.nodecps) cellules += c; cellulesMax += (long)co.vertexCount * co.cpPerVertex; } }
                    état.Append("- couche ").Append(couche.id).Append(" : rayon ").Append(N(couche.orbitRadius / 1000.0)).Append(" km, ").Append(nNœuds).Append(" nœuds (structure ").Append(Pct(spN, spNMax)).Append("), ").Append(nCad).Append(" cadres (").Append(Pct(spC, spCMax)).Append("), ").Append(nCoq).Append(" coques (cellules ").Append(Pct(cellules, cellulesMax)).Append(")\n");
                }
                // The blueprint object is freed whether or not a code was produced.
                var bp = DysonBlueprintData.CreateNew();
                if (bp.GenerateBlueprintCode(EDysonBlueprintType.DysonSphere, sphère, null))
                {
                    File.WriteAllText(Path.Combine(dossier, "Sphère - " + NomFichier(nom) + ".txt"), bp.ToBase64String()); // UTF8 sans BOM
                    état.Append("  plan : Sphère - ").Append(NomFichier(nom)).Append(".txt\n");
                }
                bp.Free();
            }
            // The state file is written even when no sphere qualifies, then holding only its
            // header.
            File.WriteAllText(Path.Combine(dossier, "Sphères - état.txt"), état.ToString(), new UTF8Encoding(true));
            return "Sphères : " + n + ", état dans « Sphères - état.txt »\n";
        }

        /// <summary>
        /// Percentage with one decimal, or "-" when the maximum is zero; e.g. 3 of 8 gives "37.5
        /// %".
        /// </summary>
        static string Pct(long a, long b) => b > 0 ? (100.0 * a / b).ToString("0.#") + " %" : "-";

        // === FICHES D'IMPLANTATION : bâtiments, stations et ce qu'elles échangent ===
        static string LatLong(Vector3 pos)
        {
            // The clamp keeps Asin defined when the normalised y drifts slightly past ±1. Degrees
            // are rounded and the sign becomes N/S or E/O, with 0 counted as N and E.
            Vector3 d = pos.normalized;
            double lat = Math.Asin(Mathf.Clamp(d.y, -1f, 1f)) * 180.0 / Math.PI;
            double lon = Math.Atan2(d.x, -d.z) * 180.0 / Math.PI;
            return Math.Abs(Math.Round(lat)) + "° " + (lat >= 0 ? "N" : "S") + " " + Math.Abs(Math.Round(lon)) + "° " + (lon >= 0 ? "E" : "O");
        }

        /// <summary>
        /// Maps the logic value by its name; any value other than Supply or Demand yields an empty
        /// string, which callers show as stock.
        /// </summary>
        static string Logique(object l) => l.ToString() == "Supply" ? "fournit" : l.ToString() == "Demand" ? "demande" : "";

        static string FichesImplantation(string dossier)
        {
            int n = 0;
            foreach (var usine in Usines("")) // toutes les planètes ouvertes, même les autres étoiles
            {
                var p = usine.planet;
                var txt = new StringBuilder("IMPLANTATION de " + p.displayName + " (" + (p.star == null ? "?" : p.star.displayName) + "), partie " + GameMain.gameName + ", " + DateTime.Now.ToString("yyyy-MM-dd HH:mm") + "\n");

                // bâtiments par type
                var compte = new Dictionary<int, int>();
                int total = 0;
                for (int i = 1; i < usine.entityCursor; i++)
                {
                    var e = usine.entityPool[i];
                    if (e.id != i) continue;
                    total++;
                    // A missing key reads as 0, so this either starts a count at 1 or increments
                    // it.
                    compte.TryGetValue(e.protoId, out int k); compte[e.protoId] = k + 1;
                }
                // Such planets get no sheet and are not counted in n.
                if (total == 0) continue; // planète ouverte mais sans bâtiment : rien à implanter
                txt.Append(total).Append(" bâtiments. Par type : ").Append(string.Join(", ", compte.OrderByDescending(x => x.Value).Select(x => NomObjet(x.Key) + " " + x.Value).ToArray())).Append("\n\n");

                // stations
                var stations = new List<StationComponent>();
                // Keeps only live stations, by the same id-equals-index rule as the entity pool.
                if (usine.transport != null) for (int i = 1; i < usine.transport.stationCursor; i++) { var s = usine.transport.stationPool[i]; if (s != null && s.id == i) stations.Add(s); }
                var blocs = new Dictionary<int, Dictionary<string, int>>(); // station -> recette/type -> nombre
                var horsBloc = new Dictionary<string, int>();
                for (int i = 1; i < usine.entityCursor; i++)
                {
                    var m = usine.entityPool[i];
                    if (m.id != i) continue;
                    string quoi = null;
                    // Only assemblers, labs, fractionators, ejectors and silos are grouped; a lab
                    // in research mode is labelled by its mode rather than its recipe.
                    if (m.assemblerId > 0) { var recette = usine.factorySystem.assemblerPool[m.assemblerId].recipeId; var rp = recette > 0 ? LDB.recipes.Select(recette) : null; quoi = NomObjet(m.protoId) + " : " + (rp == null ? "sans recette" : rp.name); }
                    else if (m.labId > 0) { var lb = usine.factorySystem.labPool[m.labId]; var recette = lb.recipeId > 0 ? LDB.recipes.Select(lb.recipeId) : null; quoi = "Labo : " + (lb.researchMode ? "recherche" : recette == null ? "vide" : recette.name); }
                    else if (m.fractionatorId > 0) quoi = NomObjet(m.protoId); // fractionneur
                    else if (m.ejectorId > 0 || m.siloId > 0) quoi = NomObjet(m.protoId);
                    if (quoi == null) continue;
                    // Each machine joins the nearest planetary or interstellar station within 120
                    // m. Distances are compared squared to avoid square roots, so dMin starts at
                    // 14400; a machine 130 m from every station lands in horsBloc.
                    int proche = 0; float dMin = 120f * 120f;
                    foreach (var s in stations) if (!s.isCollector && !s.isVeinCollector)
                    {
                        var ps = usine.entityPool[s.entityId].pos; float d = (ps - m.pos).sqrMagnitude;
                        if (d < dMin) { dMin = d; proche = s.id; }
                    }
                    // A station's dictionary is created the first time a machine joins it.
                    var dest = proche > 0 ? (blocs.TryGetValue(proche, out var b2) ? b2 : blocs[proche] = new Dictionary<string, int>()) : horsBloc;
                    dest.TryGetValue(quoi, out int k); dest[quoi] = k + 1;
                }

                // Stations are listed from north to south by the y of their direction from the
                // planet centre.
                foreach (var s in stations.OrderByDescending(x => usine.entityPool[x.entityId].pos.normalized.y))
                {
                    // Collector flags are tested before isStellar, so a collector is never
                    // labelled interstellar.
                    string type = s.isCollector ? "Collecteur orbital" : s.isVeinCollector ? "Station d'extraction" : s.isStellar ? "Station interstellaire" : "Station planétaire";
                    txt.Append("[").Append(type).Append(" ").Append(s.id).Append("] ").Append(LatLong(usine.entityPool[s.entityId].pos)).Append('\n');
                    // échange avec la planète et avec la galaxie (interstellaire seulement)
                    var lignes = new List<string>();
                    if (s.storage != null) foreach (var sl in s.storage)
                    {
                        if (sl.itemId <= 0) continue;
                        // Galaxy logic is only read for interstellar stations.
                        string loc = Logique(sl.localLogic), dist = s.isStellar ? Logique(sl.remoteLogic) : "";
                        // An item with neither logic set is shown as stock; e.g. local Supply with
                        // remote Demand gives "(planète : fournit, galaxie : demande)".
                        lignes.Add(NomObjet(sl.itemId) + (loc == "" && dist == "" ? " (stock)" : " (" + (loc != "" ? "planète : " + loc : "") + (loc != "" && dist != "" ? ", " : "") + (dist != "" ? "galaxie : " + dist : "") + ")"));
                    }
                    if (lignes.Count > 0) txt.Append("  échange : ").Append(string.Join(" ; ", lignes.ToArray())).Append('\n');
                    if (blocs.TryGetValue(s.id, out var dic)) txt.Append("  machines autour : ").Append(string.Join(", ", dic.OrderByDescending(x => x.Value).Select(x => x.Key + " x" + x.Value).ToArray())).Append('\n');
                }
                // Machines with no station within 120 m are listed once at the end, most frequent
                // first.
                if (horsBloc.Count > 0) txt.Append("[Hors bloc : à plus de 120 m d'une station]\n  ").Append(string.Join(", ", horsBloc.OrderByDescending(x => x.Value).Select(x => x.Key + " x" + x.Value).ToArray())).Append('\n');

                // One sheet per planet, replacing the previous one of the same name.
                File.WriteAllText(Path.Combine(dossier, "Fiche - " + NomFichier(p.displayName) + ".txt"), txt.ToString(), new UTF8Encoding(true));
                n++;
            }
            return "Fiches d'implantation : " + n + " planètes\n";
        }
    }
}
