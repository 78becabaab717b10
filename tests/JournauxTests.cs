/*
 * Tests the two log-reading routes: "erreurs" reads BepInEx's LogOutput.log, and "voix" reads the
 * daily voice history files. Each test first checks the answer when the file or folder is missing.
 * It then writes sample content and checks counts, ordering and filters.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace JarvisCortex.Tests
{
    public class JournauxTests
    {
        [Fact]
        public void Erreurs_LesPlusRecentesEnHaut_AvecTraceEtMarqueJarvis()
        {
            using var partie = new Partie();
            string journal = Path.Combine(BepInEx.Paths.BepInExRootPath, "LogOutput.log");
            Assert.Equal("ERREURS\nJournal de BepInEx introuvable : " + journal, partie.Appeler("erreurs"));

            // The sample holds 12 error lines (one Fatal and eleven Error). Only "boum 0" cites
            // Jarvis, through its stack trace lines. The Info and Warning lines are not counted.
            var lignes = new[] { "[Info   :BepInEx] Chargement", "[Error  :Cortex] boum 0", "   at Jarvis.Voix.Dire()", "   at Unity.Main()", "[Warning:X] rien" }
                .Concat(Enumerable.Range(1, 10).Select(i => "[Error  :X] boum " + i))
                .Concat(new[] { "[Fatal  :Unity] fin" });
            // The content starts with a byte-order mark, so the count is checked with one present.
            File.WriteAllText(journal, "\uFEFF" + string.Join("\n", lignes) + "\n");

            string deux = partie.Appeler("erreurs", "n", "2");
            Assert.Equal("ERREURS\n12 erreurs depuis le lancement du jeu, dont 1 qui citent Jarvis.\nLes 2 plus récentes (la dernière en haut) :\n[Fatal  :Unity] fin\n[Error  :X] boum 10\n", deux);
            string parDefaut = partie.Appeler("erreurs");
            Assert.Contains("Les 10 plus récentes", parDefaut);
            Assert.DoesNotContain("boum 1\n", parDefaut);
            // A non-numeric n falls back to the default of 10, giving the same answer as no n.
            Assert.Equal(parDefaut, partie.Appeler("erreurs", "n", "dix"));
            // With n large enough to reach the oldest error, its stack lines follow it,
            // re-indented from three to four spaces. The entry is prefixed with [Jarvis] because
            // the trace names Jarvis.
            Assert.EndsWith("[Jarvis] [Error  :Cortex] boum 0\n    at Jarvis.Voix.Dire()\n    at Unity.Main()\n", partie.Appeler("erreurs", "n", "50"));
        }

        [Fact]
        public void Voix_ParJour_SeuilDuDemarrage_PiresCommandes_EtDetail()
        {
            using var partie = new Partie();
            string dossier = Path.Combine(GameConfig.gameDocumentFolder, "Jarvis", "Voix");
            Assert.Equal("VOIX\nPas encore d'historique de la voix (" + dossier + ").", partie.Appeler("voix"));

            Directory.CreateDirectory(dossier);
            // Each line holds a time, a score, an optional [command] and the heard text. On 14 Dec
            // there is no start line, and the day shows threshold 0.70. The mean is
            // (0.90+0.50+0.70)/3 = 0.70, and only 0.50 is below the threshold. On 15 Dec, "seuil
            // 0.80" sets the threshold, and the unreadable line and the 9.99 score are left out.
            // That leaves 0.60 and 0.76: mean 0.68, both below 0.80. For cap, (0.90+0.50+0.76)/3
            // gives 0.72 over 3 lines.
            File.WriteAllText(Path.Combine(dossier, "2026-12-14.txt"), "09:00:00 0.90 [cap] mets le cap\n09:00:01 0.50 [cap] met le cape\n09:00:02 0.70 sans nom\n");
            File.WriteAllText(Path.Combine(dossier, "2026-12-15.txt"),
                "10:00:00 0.60 [miner] mine\n10:00:01 Démarré, seuil 0.80, micro\n10:00:02 0.76 [cap] cap\n10:00:03 rien à lire\n10:00:04 9.99 [cap] trop\n");
            // A file whose name is not a date is ignored.
            File.WriteAllText(Path.Combine(dossier, "notes.txt"), "10:00:00 0.10 [cap] pas un jour\n");

            string resume = partie.Appeler("voix");
            Assert.Equal("VOIX\nPar jour : phrases comprises, score moyen, sous le seuil.\n"
                + "  2026-12-14 : 3, 0.70, 1 (seuil 0.70)\n"
                + "  2026-12-15 : 2, 0.68, 2 (seuil 0.80)\n"
                + "Commandes les moins bien comprises (score moyen, nombre) :\n  cap : 0.72, 3\n", resume);
            Assert.EndsWith("Phrases sous le seuil (les 30 dernières) :\n  2026-12-14 09:00:01 0.50 [cap] met le cape\n"
                + "  2026-12-15 10:00:00 0.60 [miner] mine\n  2026-12-15 10:00:02 0.76 [cap] cap\n", partie.Appeler("voix", "detail", "1"));
            // jours=1 keeps only the latest day, and the command ranking is then absent.
            string unJour = partie.Appeler("voix", "jours", "1");
            Assert.DoesNotContain("2026-12-14", unJour);
            Assert.DoesNotContain("Commandes les moins", unJour);
        }
    }
}
