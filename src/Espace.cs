/*
 * Reads the game's cosmic-message and space-object state and turns it into text replies that all
 * start with ESPACE. It tells detected and found messages apart through feature keys in the game
 * history. Lire lists messages nearest first and, with spoil, also the communicator and the other
 * doodads. Cap resolves a target by id, by the comm prefix or by name, then points the player's
 * navigation indicator at it. Recolter collects ready decorations from every space object and
 * tallies the outcome. All three share Distance, Etoile and Deco for wording, and each checks for
 * a running game before reading GameMain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using BepInEx;
using BepInEx.Bootstrap;
using JarvisDSP;

namespace JarvisCortex
{
    /// <summary>
    /// Messages cosmiques et objets de l'espace :
    ///  - espace : montre les messages cosmiques et un repère sur une cible exacte ;
    ///  - recolter (outil de développement) : ramasse les décorations prêtes de tous les objets de l'espace.
    /// </summary>
    static class Espace
    {
        /// <summary>
        /// A message's proto id is added to these bases to form its history keys: id 7 gives
        /// 3500007 for detected and 3520007 for found.
        /// </summary>
        const int Detecte = 3500000;          // clés d'historique du jeu (HasFeatureKey) pour les messages cosmiques
        const int Trouve = 3520000;
        /// <summary>
        /// Divisor for distances printed with the al suffix; both Distance and Etoile use it.
        /// </summary>
        const double AnneeLumiere = 2400000.0;

        /// <summary>
        /// Measures the gap between two universe positions. Below 240000 it divides by 40000 and
        /// prints UA; otherwise it divides by AnneeLumiere and prints al. For example, 120000 gives
        /// 3.0 UA and 4800000 gives 2.0 al.
        /// </summary>
        static string Distance(VectorLF3 a, VectorLF3 b)
        {
            double ua = (a - b).magnitude;
            return ua < 240000 ? (ua / 40000.0).ToString("0.0") + " UA" : (ua / AnneeLumiere).ToString("0.0") + " al";
        }

        /// <summary>
        /// Says where a doodad sits. It uses nearStar when that is set; otherwise it scans every
        /// non-null galaxy star for the smallest distance and words the result as being in the void
        /// at that distance from the star. With no star at all it returns a question mark.
        /// </summary>
        static string Etoile(DoodadData x)
        {
            if (x.nearStar != null) return x.nearStar.displayName;
            StarData near = null; double best = double.MaxValue;
            foreach (var s in GameMain.galaxy.stars)
            {
                if (s == null) continue;
                double d = (s.uPosition - x.uPosition).magnitude;
                if (d < best) { best = d; near = s; }
            }
            return near == null ? "?" : JarvisApi.T("dans le vide, à {0} de {1}", (best / AnneeLumiere).ToString("0.0") + " al", near.displayName);
        }

        /// <summary>
        /// Returns a suffix starting with a semicolon, or an empty string when there is no reward,
        /// so callers can append it unconditionally. Counts missing from DecorationCounts default
        /// to 1 and unnamed veges show as #id, so ids [a, b] with counts [3] read 3 × a, 1 × b. The
        /// cooldown is divided by 216000 and given an h suffix, so 432000 shows as 2 h.
        /// </summary>
        static string Deco(DoodadProto p)
        {
            if (p == null || p.DecorationVegeIds == null || p.DecorationVegeIds.Length == 0) return "";
            var liste = new List<string>();
            for (int i = 0; i < p.DecorationVegeIds.Length; i++)
            {
                var v = LDB.veges.Select(p.DecorationVegeIds[i]);
                int c = p.DecorationCounts != null && i < p.DecorationCounts.Length ? p.DecorationCounts[i] : 1;
                liste.Add(c + " × " + (v != null && !string.IsNullOrEmpty(v.name) ? v.name : "#" + p.DecorationVegeIds[i]));
            }
            return " ; " + JarvisApi.T("donne {0}, délai {1}", string.Join(", ", liste.ToArray()), (p.DecorationCoolDown / 216000.0).ToString("0.#") + " h");
        }

        /// <summary>
        /// Lowercases the text, decomposes it to FormD and drops the nonspacing marks, so É becomes
        /// e. It is applied to both the query and the proto names, so accents on either side never
        /// block a match.
        /// </summary>
        static string SansAccents(string s)
        {
            var b = new StringBuilder();
            foreach (char c in s.ToLowerInvariant().Normalize(System.Text.NormalizationForm.FormD))
                if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.NonSpacingMark) b.Append(c);
            return b.ToString();
        }

        /// <summary>
        /// Every guard returns before the target is resolved, and the assignment to
        /// indicatorDoodadObjId is the only write to game state.
        /// </summary>
        internal static string Cap(string cible, bool spoil)
        {
            if (!JarvisApi.EnPartie()) return "ESPACE\n" + JarvisApi.T("Aucune partie en cours.");
            if (!Rapport.RepereAutorise) return "ESPACE\n" + JarvisApi.T("Le repère est désactivé dans les réglages.");
            DoodadManager dm = GameMain.gameScenario == null ? null : GameMain.gameScenario.doodadManager;
            Player p = GameMain.mainPlayer;
            GameHistoryData gh = GameMain.history;
            if (dm == null || p == null || gh == null || p.navigation == null) return "ESPACE\n" + JarvisApi.T("Rien à lire pour l'instant.");

            VectorLF3 moi = p.uPosition;
            string q = cible.Trim().ToLowerInvariant();
            DoodadData cap = null; string nom = "";
            int id;
            // A numeric target is matched against cosmicMsgProtoId among the messages. Without
            // spoil, an existing message with neither key is refused. An id with no matching
            // message falls through to the not-found reply.
            if (int.TryParse(q, out id))
            {
                cap = (dm.messages ?? new DoodadData[0]).FirstOrDefault(m => m != null && m.cosmicMsgProtoId == id);
                if (cap != null && !spoil && !gh.HasFeatureKey(Trouve + id) && !gh.HasFeatureKey(Detecte + id))
                    return "ESPACE\n" + JarvisApi.T("Ce message n'est pas encore détecté.");
                nom = JarvisApi.T("Message n° {0}", id);
            }
            else if (q.StartsWith("comm"))
            {
                // Any target starting with comm selects the single communicator, and only under
                // spoil.
                if (!spoil) return "ESPACE\n" + JarvisApi.T("Ce message n'est pas encore détecté.");
                cap = dm.dfCommunicator; nom = JarvisApi.T("Communicateur de la Nuée des ombres");
            }
            else
            {
                if (!spoil) return "ESPACE\n" + JarvisApi.T("Ce message n'est pas encore détecté.");
                // Free text is matched against the other doodads only. The accent-stripped query
                // is cut to its first five characters, and doodads are tried in order of distance
                // from the player, so the nearest one whose stripped proto name contains it wins.
                const int empan = 5;
                string s = SansAccents(q);
                if (s.Length > empan) s = s.Substring(0, empan);
                foreach (var d in (dm.doodads ?? new DoodadData[0]).Where(d => d != null && d.protoId > 0).OrderBy(d => (d.uPosition - moi).magnitude))
                {
                    var dp = LDB.doodads.Select(d.protoId);
                    if (dp != null && SansAccents(dp.name ?? "").Contains(s)) { cap = d; nom = dp.name; break; }
                }
            }
            if (cap == null) return "ESPACE\n" + JarvisApi.T("Objet introuvable : {0}", cible);
            // The game's navigation indicator now follows this object; nothing moves the mecha,
            // the player still flies there.
            p.navigation.indicatorDoodadObjId = cap.objId;
            return "ESPACE\n" + JarvisApi.T("Repère posé sur {0} : {1}, à {2}. C'est toi qui voles.", nom, Etoile(cap), Distance(cap.uPosition, moi));
        }

        internal static string Recolter(bool spoil)
        {
            // Without spoil it returns before reading the game at all.
            if (!spoil) return "ESPACE\n" + JarvisApi.T("Ce message n'est pas encore détecté.");
            if (!JarvisApi.EnPartie()) return "ESPACE\n" + JarvisApi.T("Aucune partie en cours.");
            DoodadManager dm = GameMain.gameScenario == null ? null : GameMain.gameScenario.doodadManager;
            if (dm == null) return "ESPACE\n" + JarvisApi.T("Rien à lire pour l'instant.");
            var tous = new List<DoodadData>();
            if (dm.messages != null) tous.AddRange(dm.messages.Where(x => x != null && x.protoId > 0));
            if (dm.dfCommunicator != null) tous.Add(dm.dfCommunicator);
            if (dm.doodads != null) tous.AddRange(dm.doodads.Where(x => x != null && x.protoId > 0));
            // Rows are keyed by display name plus Deco text, so kinds that share a name but differ
            // in rewards stay apart. Index 0 counts collected, 1 counts waiting on a cooldown, and
            // 2 counts nothing to take.
            var par = new Dictionary<string, int[]>(); // [récoltés, attente, rien à prendre]
            foreach (var d in tous)
            {
                var av = LDB.doodads.Select(d.protoId);
                string nom = (av != null && !string.IsNullOrEmpty(av.name) ? av.name : "#" + d.protoId) + Deco(av);
                // The row is created before the config check, so kinds without any decoration
                // still appear, counted in the last column.
                int[] c; if (!par.TryGetValue(nom, out c)) par[nom] = c = new int[3];
                if (!dm.HasDecorationConfig(d)) { c[2]++; continue; }
                // An object still cooling down is counted without trying to collect it; a failed
                // TryCollectDecoration also lands in the last column.
                if (dm.GetDecorationCooldownRemainingTicks(d) > 0) c[1]++;
                else if (dm.TryCollectDecoration(d, true)) c[0]++;
                else c[2]++;
            }
            var a = new StringBuilder("ESPACE (recolter=1 : outil de développement)\n");
            a.Append(JarvisApi.T("Par sorte d'objet : récoltés, en attente du délai, rien à prendre.")).Append('\n');
            // Kinds with the most collections come first.
            foreach (var kv in par.OrderByDescending(x => x.Value[0]))
                a.Append("  - ").Append(kv.Key).Append(" : ").Append(kv.Value[0]).Append(", ").Append(kv.Value[1]).Append(", ").Append(kv.Value[2]).Append('\n');
            return a.ToString();
        }

        internal static string Lire(bool spoil)
        {
            if (!JarvisApi.EnPartie()) return "ESPACE\n" + JarvisApi.T("Aucune partie en cours.");
            DoodadManager dm = GameMain.gameScenario == null ? null : GameMain.gameScenario.doodadManager;
            Player p = GameMain.mainPlayer;
            GameHistoryData gh = GameMain.history;
            if (dm == null || p == null || gh == null) return "ESPACE\n" + JarvisApi.T("Rien à lire pour l'instant.");

            VectorLF3 moi = p.uPosition;
            var a = new StringBuilder("ESPACE" + (spoil ? " (spoil=1 : outil de développement, montre aussi ce qui n'est pas trouvé)" : "") + "\n");
            var messages = (dm.messages ?? new DoodadData[0]).Where(x => x != null && x.cosmicMsgProtoId > 0).ToList();
            // The totals cover every message whatever spoil says, so they can exceed the number of
            // listed lines. Each key is tested separately, so one message may add to both totals.
            int trouves = messages.Count(x => gh.HasFeatureKey(Trouve + x.cosmicMsgProtoId));
            int detectes = messages.Count(x => gh.HasFeatureKey(Detecte + x.cosmicMsgProtoId));
            a.Append(JarvisApi.T("Messages cosmiques : {0} dans la galaxie, {1} détectés, {2} trouvés.", messages.Count, detectes, trouves)).Append('\n');
            // Distance from the player's position, captured once; it orders the messages and picks
            // each group's nearest doodad.
            double Dm(DoodadData x) { return (x.uPosition - moi).magnitude; }
            foreach (var m in messages.OrderBy(Dm))
            {
                bool trouve = gh.HasFeatureKey(Trouve + m.cosmicMsgProtoId), detect = gh.HasFeatureKey(Detecte + m.cosmicMsgProtoId);
                // Without spoil, only messages holding a detected or found key are listed, and
                // found takes precedence over detected in the status.
                if (!spoil && !trouve && !detect) continue;
                var p0 = LDB.doodads.Select(m.protoId);
                a.Append("  - ").Append(JarvisApi.T("Message n° {0}", m.cosmicMsgProtoId)).Append(p0 != null && !string.IsNullOrEmpty(p0.name) ? " (" + p0.name + ")" : "").Append(" : ")
                 .Append(Etoile(m)).Append(", ").Append(Distance(m.uPosition, moi)).Append(trouve ? ", trouvé" : detect ? ", détecté" : ", pas trouvé")
                 .Append(Deco(p0)).Append('\n');
            }
            // Without spoil the reply ends here, so the communicator and the other doodads stay
            // out of it.
            if (!spoil) return a.ToString();
            if (dm.dfCommunicator != null)
                a.Append(JarvisApi.T("Communicateur de la Nuée des ombres : près de {0}, à {1}.", Etoile(dm.dfCommunicator), Distance(dm.dfCommunicator.uPosition, moi))).Append('\n');
            var autres = (dm.doodads ?? new DoodadData[0]).Where(x => x != null && x.protoId > 0).ToList();
            a.Append(JarvisApi.T("Autres objets de l'espace (doodads) : {0}.", autres.Count)).Append('\n');
            // Doodads are grouped by protoId, largest groups first, and each group shows only its
            // nearest member. GroupBy never yields an empty group, so First always has an element.
            foreach (var g in autres.GroupBy(x => x.protoId).OrderByDescending(g => g.Count()))
            {
                var proto = LDB.doodads.Select(g.Key);
                var pres = g.OrderBy(Dm).First();
                a.Append("  - ").Append(proto != null ? proto.name : "#" + g.Key).Append(" : ").Append(g.Count())
                 .Append(", le plus proche : ").Append(Etoile(pres)).Append(" (").Append(Distance(pres.uPosition, moi)).Append(")").Append(Deco(proto)).Append('\n');
            }
            return a.ToString();
        }
    }
}
