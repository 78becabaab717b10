/*
 * Checks what loading the plug-in does to the AI folder under the game documents folder, and that
 * the HTTP server returns the guide text. Each test builds a fresh Partie, whose constructor loads
 * the plug-in once. Calling Charger again simulates a restart over the files left by the first
 * load. The console output that Partie captures is the log the assertions read.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using JarvisDSP;
using Xunit;

namespace JarvisCortex.Tests
{
    public class DemarrageTests
    {
        [Fact]
        public void Demarrage_PrepareLeDossierDeLIa_EtLeNoteDansLeJournal()
        {
            using var partie = new Partie();
            string ia = Path.Combine(GameConfig.gameDocumentFolder, "Jarvis IA");
            // The expected line ends with "\n", so the folder path must be the last thing on that
            // log line.
            Assert.Contains("[Info   :Jarvis Cortex - Dyson Sphere Program] Dossier de l'IA : " + ia + "\n", partie.Sortie);
            Assert.Contains("] Jarvis Cortex prêt : /guide", partie.Sortie);
            string consignes = File.ReadAllText(Path.Combine(ia, "CLAUDE.md"));
            Assert.StartsWith("# Jarvis Cortex: instructions for the AI", consignes);
            Assert.Equal(consignes, File.ReadAllText(Path.Combine(ia, "AGENTS.md")));
            Assert.Equal(consignes, File.ReadAllText(Path.Combine(ia, "QWEN.md")));
            using var reglages = JsonDocument.Parse(File.ReadAllText(Path.Combine(ia, ".claude", "settings.json")));
            var permissions = reglages.RootElement.GetProperty("permissions");
            // Only two commands are allowed: plain and -G (query-string) curl calls to the local
            // server on port 8770, both capped at 12 seconds. The order of the two entries matters
            // because Assert.Equal compares sequences.
            Assert.Equal(new[] { "Bash(curl -s --max-time 12 http://127.0.0.1:8770/:*)", "Bash(curl -sG --max-time 12 http://127.0.0.1:8770/:*)" },
                permissions.GetProperty("allow").EnumerateArray().Select(x => x.GetString()));
            var refus = permissions.GetProperty("deny").EnumerateArray().Select(x => x.GetString()).ToList();
            Assert.Equal(12, refus.Count);
            Assert.Contains("Bash(curl -sG --max-time 12 http://127.0.0.1:8770/fantomes?valider:*)", refus);
            // La forme des consignes pour les arguments, sur une commande qui change la partie.
            foreach (string commande in new[] { "fantomes --data-urlencode \"valider=1\"", "graines --data-urlencode \"cap=1\"" })
            {
                // Drops the leading "Bash(" (5 characters) and the trailing ":*)" (3 characters)
                // of each deny rule to get a bare command prefix. Some prefix must then start the
                // full curl line that passes arguments with --data-urlencode. This shows the deny
                // list also blocks the argument form, not only the "?valider" query form checked
                // above.
                Assert.Contains(refus, r => ("curl -sG --max-time 12 http://127.0.0.1:8770/" + commande).StartsWith(r.Substring(5, r.Length - 8)));
            }
            Assert.True(File.Exists(Path.Combine(ia, "NOTES.md")));
            Assert.True(Directory.Exists(Path.Combine(ia, "Perso")));
        }

        [Fact]
        public void Redemarrage_RefaitLesConsignes_EtGardeLesNotes()
        {
            using var partie = new Partie();
            string ia = Path.Combine(GameConfig.gameDocumentFolder, "Jarvis IA");
            string consignes = File.ReadAllText(Path.Combine(ia, "CLAUDE.md"));
            // Both files are edited before reloading to show which ones a load rewrites: CLAUDE.md
            // goes back to the generated text, and NOTES.md keeps the user's content.
            File.WriteAllText(Path.Combine(ia, "CLAUDE.md"), "retouché");
            File.WriteAllText(Path.Combine(ia, "NOTES.md"), "mes notes");
            partie.Charger();
            Assert.Equal(consignes, File.ReadAllText(Path.Combine(ia, "CLAUDE.md")));
            Assert.Equal("mes notes", File.ReadAllText(Path.Combine(ia, "NOTES.md")));
        }

        [Fact]
        public void Demarrage_DossierImpossible_AvertitEtSertQuandMeme()
        {
            using var partie = new Partie();
            string ia = Path.Combine(GameConfig.gameDocumentFolder, "Jarvis IA");
            // A plain file with the folder's name takes its place, so creating the folder fails on
            // the next load.
            Directory.Delete(ia, true);
            File.WriteAllText(ia, "un fichier à la place du dossier");
            partie.Charger();
            Assert.Contains("[Warning:Jarvis Cortex - Dyson Sphere Program] Dossier de l'IA : ", partie.Sortie);
            // The load still completes after the warning and the routes answer; "non" is the state
            // before the guide has been read.
            Assert.Equal("BRANCHE|non", partie.Appeler("branche"));
        }

        [Fact]
        public async Task Guide_ParHttp_RepondLeTexteDuGuide()
        {
            using var partie = new Partie();
            // Port 0 makes the OS pick a free port, which is released at once so the server can
            // bind it.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int port = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            JarvisApi.Demarrer(port);
            try
            {
                string texte = await new HttpClient().GetStringAsync("http://127.0.0.1:" + port + "/guide");
                Assert.StartsWith("JARVIS CORTEX : GUIDE DE L'IA (à lire en premier", texte);
                Assert.Equal(Guide.Texte, texte);
            }
            finally
            {
                // Stops the server even when an assertion fails, so later tests can start it
                // again.
                JarvisApi.Arreter();
            }
        }
    }
}
