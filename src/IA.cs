/*
 * Prepares a folder for coding assistants and builds two plain-text reports. PreparerDossier finds
 * the folder through Dossier and writes one instruction text to three markdown files and a
 * permission file through Ecrire, which leaves a file alone when its content already matches. It
 * creates the notes file and the Perso folder only when they are missing. Erreurs and Voix both
 * read through LireLignes, which tolerates files still open for writing. Erreurs collects error
 * and fatal entries from the BepInEx log with their trailing lines. Voix turns daily voice files
 * into per-day counts, averages, below-threshold lines and the worst-scoring commands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JarvisDSP;

namespace JarvisCortex
{
    /// <summary>
    /// Dossiers et consignes posés pour les IA de code (Claude Code, ...) : lancé depuis ce
    /// dossier, le jeu est lu sans rien autoriser de chez elles. CLAUDE.md, AGENTS.md et
    /// QWEN.md portent le même texte (chacune lit le sien).
    /// </summary>
    internal static class IA
    {
        /// <summary>
        /// Written verbatim to every instruction file on each preparation; Ecrire compares files
        /// against it, so any edit to this text makes every copy be rewritten on the next start.
        /// </summary>
        private const string Instructions = @"# Jarvis Cortex: instructions for the AI

This file is rewritten by Jarvis Cortex each time the game starts. Keep your own notes in NOTES.md and your files in the
Perso folder: Cortex never touches them, even when it is updated. Same for .claude/settings.local.json (the player's own
settings); .claude/settings.json is Cortex's and lets you read the game without asking each time.

When the player says hello (or anything to start), read /guide first: the game then says ""Cortex online"" with Cortex's voice,
which proves to the player that you are connected. Then answer them.

You are connected to the player's Dyson Sphere Program game through Jarvis (a voice assistant mod) and Jarvis Cortex.
While the game runs, Jarvis answers in plain text on http://127.0.0.1:8770/ (this PC only).

## First thing to do

1. Read http://127.0.0.1:8770/guide : who does what, how to query the game, the rules, the tools by need.
   Example: `curl -s --max-time 12 http://127.0.0.1:8770/guide`
   Always use exactly these two forms (they are allowed without asking the player):
   `curl -s --max-time 12 http://127.0.0.1:8770/<command>` and, for arguments,
   `curl -sG --max-time 12 http://127.0.0.1:8770/<command> --data-urlencode ""name=value""` (no accents in values).
2. Then `/resume` (overview) and `/recherches` (where the player is in the game).
3. ""Connection refused"" = the game is closed or was started without Jarvis.

## Rules (always)

- Answer in the player's language. Short answers: the problem, the cause, the action; three priorities at most.
- Read only by default. Anything that changes the game asks the player a question first; the PLAYER answers yes or no.
  Never call /oui, /combat, /graines?cap=1 or /fantomes?valider=1 on your own.
- Never fly the mecha. Never apply a mecha design for the player (the ""Apply"" click is theirs).
- Never the starting pod. No cheating: only say what the player's research shows.
- To follow a job in progress, use the reading command (for example /betonner?etat=1), never the one that starts it.

## Every now and then

- `/erreurs`: errors of the mod. Explain them to the player. If you propose a fix to the mod's code, warn that a local fix
  makes a version different from the official one (the next update overwrites it), and invite the player to send it back
  on GitHub: https://github.com/Galmetor-Mods/Jarvis-DSP/issues
- `/voix`: what the voice understood, day by day. If scores drop or the same command keeps failing, offer to redo the
  microphone test (""Jarvis, settings"", then ""Set up Jarvis"") or to add the player's own way of saying the command.

## Spoilers: the player decides

- Cortex reads the whole game, a bit like an admin: used the wrong way, it can ruin the player's discoveries.
  Reveal hidden things or act only when the player asks. Examples: `/espace?spoil=1` shows every cosmic message and space
  object, even those not found yet; `/espace?recolter=1&spoil=1` collects every space decoration from afar.
";

        /// <summary>
        /// Autorisations pour Claude Code : le jeu se lit sans question (curl vers le port du
        /// jeu seul), les changements de partie restent coupés.
        /// </summary>
        private static string Autorisations()
        {
            // The two command prefixes the instructions tell the assistant to use; each becomes
            // one allow rule and also serves as the stem for the deny rules built below.
            string[] lectures =
            {
                "curl -s --max-time 12 http://127.0.0.1:8770/",
                "curl -sG --max-time 12 http://127.0.0.1:8770/",
            };
            // Names appended directly after each prefix, so two prefixes and five names give ten
            // deny rules, e.g. the plain prefix followed by oui; the -sG prefix adds one more for
            // each name with an argument, in the --data-urlencode form, so twelve in all.
            string[] changements = { "oui", "combat", "graines?cap", "fantomes?valider", "sable" };
            var allow = new List<string>();
            var deny = new List<string>();
            foreach (string l in lectures)
            {
                // Each rule wraps the prefix as Bash(prefix:*) inside a quoted JSON string; the
                // leading spaces and the Join separator below set the indentation.
                allow.Add("    \"Bash(" + l + ":*)\"");
                foreach (string c in changements)
                {
                    deny.Add("    \"Bash(" + l + c + ":*)\"");
                    // Avec -sG, l'argument suit l'adresse : --data-urlencode "cap=1".
                    if (l.StartsWith("curl -sG") && c.Contains("?"))
                    {
                        deny.Add("    \"Bash(" + l + c.Replace("?", " --data-urlencode \\\"") + ":*)\"");
                    }
                }
            }
            // JSON is assembled by concatenation, which stays valid only while every quote or
            // backslash in the rule texts is escaped, as the --data-urlencode rules do.
            return "{\n  \"permissions\": {\n    \"allow\": [\n  " + string.Join(",\n  ", allow.ToArray()) +
                "\n    ],\n    \"deny\": [\n  " + string.Join(",\n  ", deny.ToArray()) +
                "\n    ]\n  }\n}\n";
        }

        /// <summary>
        /// Crée le dossier, les consignes et le coin du joueur s'ils manquent, et ramène le
        /// chemin du dossier à ouvrir.
        /// </summary>
        internal static string PreparerDossier()
        {
            string dossier = Dossier();
            // Must run before any write, because File.WriteAllText throws when the directory does
            // not exist; it does nothing if the folder is already there.
            Directory.CreateDirectory(dossier);
            // Each copy is compared and rewritten separately, so a hand-edited copy is restored
            // while untouched ones keep their files.
            foreach (string f in new[] { "CLAUDE.md", "AGENTS.md", "QWEN.md" })
            {
                // Écrit seulement si le texte a changé.
                Ecrire(Path.Combine(dossier, f), Instructions);
            }
            // The settings file lives in a subfolder that must be created first for the same
            // reason; a settings.local.json beside it is never written here.
            Directory.CreateDirectory(Path.Combine(dossier, ".claude"));
            Ecrire(Path.Combine(Path.Combine(dossier, ".claude"), "settings.json"),
                Autorisations());
            string notes = Path.Combine(dossier, "NOTES.md");
            // Written only when absent, so edits by the player or the assistant survive every
            // restart, unlike the instruction files.
            if (!File.Exists(notes))
            {
                // UTF8Encoding(false) writes no byte order mark, like the other files written
                // here.
                File.WriteAllText(notes,
                    "# Notes\n\nThe AI and the player can write here; Jarvis Cortex never rewrites this file.\n",
                    new UTF8Encoding(false));
            }
            // Only created, never filled or cleared, so whatever is placed in it stays as it is.
            Directory.CreateDirectory(Path.Combine(dossier, "Perso"));
            return dossier;
        }

        /// <summary>
        /// Rewrites f only when it is missing or its text differs. File.ReadAllText with
        /// Encoding.UTF8 drops a leading byte order mark, so a file with a mark and the same text
        /// still counts as equal.
        /// </summary>
        private static void Ecrire(string f, string texte)
        {
            if (!File.Exists(f) || File.ReadAllText(f, Encoding.UTF8) != texte)
            {
                File.WriteAllText(f, texte, new UTF8Encoding(false));
            }
        }

        /// <summary>
        /// Dossier de Jarvis IA.
        /// </summary>
        internal static string Dossier()
        {
            // Uses the game's document folder when it is set and falls back to the user's
            // Documents folder when it is null.
            string docs = GameConfig.gameDocumentFolder
                ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            return Path.Combine(docs, "Jarvis IA");
        }

        // Journal partagé avec BepInEx (écrit en continu, fermé par le jeu) : lu sans
        // verrou exclusif, donc aussi pendant la partie.
        private static List<string> LireLignes(string f)
        {
            var lignes = new List<string>();
            using (var fs = new FileStream(f, FileMode.Open, FileAccess.Read,
                FileShare.ReadWrite | FileShare.Delete))
            using (var r = new StreamReader(fs, Encoding.UTF8))
            {
                string l;
                // Reads up to the end of the file as it stands now; lines appended later are not
                // included.
                while ((l = r.ReadLine()) != null)
                {
                    // Removes any U+FEFF at the start of a line so that prefix checks such as the
                    // error-level test still match.
                    lignes.Add(l.TrimStart('\uFEFF'));
                }
            }
            return lignes;
        }

        /// <summary>
        /// Counts every error and fatal entry in the log, then lists the most recent n, newest
        /// first, marking those that mention Jarvis.
        /// </summary>
        internal static string Erreurs(string n)
        {
            string journal = Path.Combine(BepInEx.Paths.BepInExRootPath, "LogOutput.log");
            if (!File.Exists(journal))
            {
                // Reports the expected path instead of reading when the log is absent.
                return "ERREURS\n" + JarvisApi.T("Journal de BepInEx introuvable : {0}", journal);
            }
            int plus;
            // A missing, non-numeric, zero or negative n falls back to 10.
            if (!int.TryParse(n, out plus) || plus <= 0)
            {
                plus = 10;
            }
            List<string> lignes = LireLignes(journal);
            var trouvees = new List<string>();
            for (int i = 0; i < lignes.Count; i++)
            {
                // Only lines starting with [Error or [Fatal begin an entry; every other level is
                // skipped.
                if (!lignes[i].StartsWith("[Error") && !lignes[i].StartsWith("[Fatal"))
                {
                    continue;
                }
                var sb = new StringBuilder(lignes[i]);
                // Les lignes suivantes (trace BepInEx) apportent l'endroit de l'erreur.
                for (int j = i + 1, coupees = 0; j < lignes.Count && !lignes[j].StartsWith("[") &&
                    coupees < 8; j++, coupees++)
                {
                    sb.Append('\n').Append("    ").Append(lignes[j].Trim());
                }
                trouvees.Add(sb.ToString());
            }
            // Case-insensitive search over the whole entry, so a mention in the attached trace
            // lines also counts.
            int citeesJarvis = trouvees.Count(x =>
                x.IndexOf("Jarvis", StringComparison.OrdinalIgnoreCase) >= 0);
            var o = new StringBuilder("ERREURS\n");
            o.Append(JarvisApi.T("{0} erreurs depuis le lancement du jeu, dont {1} qui citent Jarvis.",
                trouvees.Count, citeesJarvis)).Append('\n');
            // With no entries, only the header and the count line are returned.
            if (trouvees.Count == 0)
            {
                return o.ToString();
            }
            o.Append(JarvisApi.T("Les {0} plus récentes (la dernière en haut) :", Math.Min(plus, trouvees.Count)))
                .Append('\n');
            // Walks backward from the last entry to put the newest first; e.g. 25 entries with
            // plus 10 print indices 24 down to 15.
            for (int i = trouvees.Count - 1; i >= Math.Max(0, trouvees.Count - plus); i--)
            {
                o.Append(trouvees[i].IndexOf("Jarvis", StringComparison.OrdinalIgnoreCase) >= 0
                    ? "[Jarvis] " : "").Append(trouvees[i]).Append('\n');
            }
            return o.ToString();
        }

        /// <summary>
        /// Summarises the last jours daily files, default 7, one line per day, then the
        /// worst-scoring commands over those days; with detail "1" it also lists the last 30
        /// below-threshold lines.
        /// </summary>
        internal static string Voix(string jours, string detail)
        {
            string dossier = Path.Combine(JarvisApi.DossierHistorique(), "Voix");
            if (!Directory.Exists(dossier))
            {
                return "VOIX\n" + JarvisApi.T("Pas encore d'historique de la voix ({0}).", dossier);
            }
            int n;
            if (!int.TryParse(jours, out n) || n <= 0)
            {
                n = 7;
            }
            // Invariant culture makes parsing and formatting use a dot as the decimal separator
            // whatever the system culture is.
            var invariante = System.Globalization.CultureInfo.InvariantCulture;
            // Only names shaped like four, two and two characters joined by dashes are taken;
            // sorting by name orders them chronologically when they hold year, month and day.
            string[] fichiers = Directory.GetFiles(dossier, "????-??-??.txt")
                .OrderBy(x => x).ToArray();
            // Keeps the last n files; e.g. 10 files with n 7 skips the first 3, and with fewer
            // files than n all are kept.
            fichiers = fichiers.Skip(Math.Max(0, fichiers.Length - n)).ToArray();
            var o = new StringBuilder("VOIX\n");
            o.Append(JarvisApi.T("Par jour : phrases comprises, score moyen, sous le seuil.")).Append('\n');
            var parCommande = new Dictionary<string, List<double>>();
            // Collected across all days in file then line order, so the last entries are the most
            // recent.
            var bas = new List<string>();
            foreach (string f in fichiers)
            {
                // The threshold restarts at 0.7 for each file, and a start line changes it only
                // for the lines that follow it.
                double seuil = 0.7, somme = 0;
                int comprises = 0, sousSeuil = 0;
                foreach (string l in LireLignes(f))
                {
                    // "HH:mm:ss score [commande] texte", ou "HH:mm:ss Démarré, seuil x, ..."
                    if (l.Length < 10)
                    {
                        continue;
                    }
                    string corps = l.Substring(9);
                    if (corps.StartsWith("Démarré, seuil "))
                    {
                        // Takes the text after the 15-character start prefix up to the first
                        // comma; e.g. "Démarré, seuil 0.75, ..." yields 0.75.
                        string sv = corps.Substring(15).Split(',')[0];
                        double sval;
                        if (double.TryParse(sv.Replace(',', '.'),
                            System.Globalization.NumberStyles.Float, invariante, out sval))
                        {
                            seuil = sval;
                        }
                        continue;
                    }
                    int esp = corps.IndexOf(' ');
                    // A criterion line starts with a four-character score such as 0.85 followed by
                    // a space, so the first space must be at index 4 and a dot at index 1.
                    if (esp != 4 || corps[1] != '.')
                    {
                        continue; // pas une ligne de critère ("0.85 [nom] texte")
                    }
                    double score;
                    // Scores above 1.0 are dropped, e.g. 9.99 passes the shape test but is
                    // discarded here.
                    if (!double.TryParse(corps.Substring(0, esp),
                        System.Globalization.NumberStyles.Float, invariante, out score) || score > 1.0)
                    {
                        continue;
                    }
                    string reste = corps.Substring(esp + 1);
                    string cmd = "?";
                    // A bracketed name after the score becomes the command and the rest is the
                    // recognised text; without brackets the command stays "?", which counts for
                    // the day but is left out of the worst-commands list.
                    if (reste.StartsWith("[") && reste.IndexOf(']') > 0)
                    {
                        cmd = reste.Substring(1, reste.IndexOf(']') - 1);
                        reste = reste.Substring(reste.IndexOf(']') + 1).Trim();
                    }
                    comprises++;
                    somme += score;
                    // Strictly below: a score equal to the threshold does not count.
                    if (score < seuil)
                    {
                        sousSeuil++;
                        // Records the file name, the first 8 characters of the line, the score
                        // with two decimals, the command and the text.
                        bas.Add(Path.GetFileNameWithoutExtension(f) + " " + l.Substring(0, 8) + " "
                            + score.ToString("0.00", invariante) + " [" + cmd + "] " + reste);
                    }
                    List<double> sc;
                    if (!parCommande.TryGetValue(cmd, out sc))
                    {
                        parCommande[cmd] = sc = new List<double>();
                    }
                    sc.Add(score);
                }
                // Shows count, two-decimal average or "-" when nothing was parsed, the
                // below-threshold count and the last threshold in force; e.g. scores 0.9, 0.6 and
                // 0.8 with threshold 0.7 give 3, 0.77 and 1.
                o.Append("  ").Append(Path.GetFileNameWithoutExtension(f)).Append(" : ")
                    .Append(comprises).Append(", ")
                    .Append(comprises == 0 ? "-" : (somme / comprises).ToString("0.00", invariante))
                    .Append(", ").Append(sousSeuil).Append(" (")
                    .Append(JarvisApi.T("seuil {0}", seuil.ToString("0.00", invariante))).Append(")\n");
            }
            // Les moins bien comprises : score moyen, au moins trois occurrences.
            var pires = parCommande.Where(x => x.Key != "?" && x.Value.Count >= 3)
                .OrderBy(x => x.Value.Average()).Take(8).ToList();
            // The header is printed only when some command qualifies; at most eight appear, lowest
            // average first.
            if (pires.Count > 0)
            {
                o.Append(JarvisApi.T("Commandes les moins bien comprises (score moyen, nombre) :")).Append('\n');
                foreach (var p in pires)
                {
                    o.Append("  ").Append(p.Key).Append(" : ").Append(p.Value.Average().ToString("0.00", invariante))
                        .Append(", ").Append(p.Value.Count).Append('\n');
                }
            }
            // Shown only when detail is exactly "1"; Skip keeps the last 30, oldest of them first.
            if (detail == "1" && bas.Count > 0)
            {
                o.Append(JarvisApi.T("Phrases sous le seuil (les 30 dernières) :")).Append('\n');
                foreach (string l in bas.Skip(Math.Max(0, bas.Count - 30)))
                {
                    o.Append("  ").Append(l).Append('\n');
                }
            }
            return o.ToString();
        }
    }
}
