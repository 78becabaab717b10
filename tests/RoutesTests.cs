/*
 * Tests the routes through Partie.Appeler, which calls JarvisApi.Repondre directly, without HTTP.
 * In this test setup, routes shared with the voice mod answer with text naming the method and the
 * arguments they received. This lets the tests check argument parsing: trimming, numeric defaults
 * and flag values.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace JarvisCortex.Tests
{
    public class RoutesTests
    {
        [Fact]
        public void Branche_NonAvantLeGuide_OuiApres_EtCortexEnLigneUneFoisParDixMinutes()
        {
            using var partie = new Partie();
            Assert.Equal("BRANCHE|non", partie.Appeler("branche"));
            Assert.Equal(Guide.Texte, partie.Appeler("guide"));
            partie.Appeler("guide");
            // Reading the guide marks the AI as connected, and the number after "oui" is the
            // minutes since it came online. Reading the guide twice logs "Cortex en ligne" only
            // once.
            Assert.Equal("BRANCHE|oui|0", partie.Appeler("branche"));
            Assert.Single(Regex.Matches(partie.Sortie, @"\[Voix\] Cortex en ligne\."));

            // Moving the timestamp back 11 minutes shows 11 in the branche answer. The next guide
            // read, past the ten-minute spacing, logs a second announcement.
            typeof(JarvisCortex).GetField("enLigne", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, DateTime.Now.AddMinutes(-11));
            Assert.Equal("BRANCHE|oui|11", partie.Appeler("branche"));
            partie.Appeler("guide");
            Assert.Equal(2, Regex.Matches(partie.Sortie, @"\[Voix\] Cortex en ligne\.").Count);
        }

        [Fact]
        public void Dire_RefuseLeVide_EtCoupeA400()
        {
            using var partie = new Partie();
            Assert.StartsWith("REFUS : texte=", partie.Appeler("dire"));
            Assert.StartsWith("REFUS : texte=", partie.Appeler("dire", "texte", "   "));
            string cent = new string('a', 100);
            Assert.Equal("DIT (voix de Cortex) : " + cent, partie.Appeler("dire", "texte", cent));
            // A 450-character text is cut to 400, both in the answer and in the voice line written
            // to the console.
            Assert.Equal("DIT (voix de Cortex) : " + new string('b', 400), partie.Appeler("dire", "texte", new string('b', 450)));
            Assert.Contains("[Voix] " + new string('b', 400) + "\n", partie.Sortie);
        }

        [Fact]
        public void RoutesDuModDeVoix_RecoiventLesArgumentsLus()
        {
            using var partie = new Partie();
            Assert.Equal("Planete.Gisement(3)", partie.Appeler("planete", "gisement", "3", "nom", "Terre"));
            // A non-numeric gisement falls back to describing the planet by name, with the
            // surrounding spaces trimmed.
            Assert.Equal("Planete.Decrire(\"Terre\")", partie.Appeler("planete", "gisement", "x", "nom", " Terre "));
            Assert.Equal("Recherches.Decrire()", partie.Appeler("recherches"));
            foreach (var (route, appel) in new[]
            {
                ("foreuse", "Chantier.Foreuse"), ("fantome", "Chantier.Poser"), ("fantomes", "Chantier.Fantomes"), ("peindre", "Exploiter.Peindre"),
                ("blocs", "Exploiter.Blocs"), ("lignes", "Exploiter.Lignes"), ("surveiller", "Exploiter.Surveiller"), ("mecha", "MechaCortex.Lire"),
                ("geothermie", "Exploiter.Geothermie"),
            })
            {
                Assert.Equal(appel + "({a=1, b=x})", partie.Appeler(route, "a", "1", "b", "x"));
            }
            Assert.Equal("Exploiter.Betonner({couleur=3}, True)", partie.Appeler("beton", "couleur", "3"));
            Assert.Equal("Rapport.Fiche(\"recettes\", \"fer\")", partie.Appeler("fiche", "quoi", "recettes", "nom", "fer "));
            // A non-numeric profondeur gives 3, and absent flags are false. The next call shows
            // that "1" turns each flag on.
            Assert.Equal("Rapport.ArbreUI(\"\", 3, \"\", False, False, False)", partie.Appeler("ui", "profondeur", "trois"));
            Assert.Equal("Rapport.ArbreUI(\"x\", 5, \"UIGame\", True, True, True)",
                partie.Appeler("ui", "chemin", "x", "profondeur", "5", "type", "UIGame", "fenetres", "1", "actifs", "1", "textes", "1"));
            // With etat=1, the route returns the assessment and evacuer has no effect.
            Assert.Equal("Rapport.RaserBilan()", partie.Appeler("raser", "etat", "1", "evacuer", "1"));
            Assert.Equal("Rapport.Raser(True)", partie.Appeler("raser", "evacuer", "1"));
            Assert.Equal("Rapport.Raser(False)", partie.Appeler("raser"));
        }
    }
}
