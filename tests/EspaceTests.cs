/*
 * Tests the "espace" route on the sample world: it lists cosmic messages, the Dark Fog
 * communicator and other space objects, and it has "cap" and "recolter" sub-commands. Without
 * "spoil", only detected messages are listed or accepted as targets. With spoil=1, everything is.
 * The distances and counts in the expected strings come from the world that Partie builds.
 */
using JarvisDSP;
using Xunit;

namespace JarvisCortex.Tests
{
    public class EspaceTests
    {
        [Fact]
        public void Espace_SansSpoilLesDetectes_AvecSpoilTout()
        {
            using var partie = new Partie();
            Assert.Equal("ESPACE\nMessages cosmiques : 2 dans la galaxie, 1 détectés, 0 trouvés.\n  - Message n° 1 (Message cosmique) : Alpha, 1.0 UA, détecté\n",
                partie.Appeler("espace"));
            // Adding this feature key marks message 1 as found, so its status becomes "trouvé" and
            // the found count goes to 1.
            GameMain.history.featureKeys.Add(3520001);
            string tout = partie.Appeler("espace", "spoil", "1");
            Assert.Contains("1 détectés, 1 trouvés.\n  - Message n° 1 (Message cosmique) : Alpha, 1.0 UA, trouvé\n"
                + "  - Message n° 2 (Message cosmique) : dans le vide, à 2.0 al de Alpha, 2.0 al, pas trouvé\n"
                + "Communicateur de la Nuée des ombres : près de Alpha, à 3.2 UA.\nAutres objets de l'espace (doodads) : 3.\n"
                + "  - Épave de vaisseau : 2, le plus proche : Alpha (1.3 UA) ; donne 3 × Débris, 1 × #101, délai 2 h\n"
                + "  - Astéroïde creux : 1, le plus proche : Alpha (5.1 UA)\n", tout);
            // With no game data, the route answers with a fixed sentence.
            GameMain.data = null;
            Assert.Equal("ESPACE\nAucune partie en cours.", partie.Appeler("espace"));
        }

        [Fact]
        public void Cap_RefuseCeQuiNEstPasDetecte_EtPoseLeRepere()
        {
            using var partie = new Partie();
            var navigation = GameMain.mainPlayer.navigation;
            // Without spoil, an undetected message id, the communicator and the wreck all get the
            // same refusal, and the marker stays at 0.
            foreach (var cible in new[] { "2", "comm", "epave" })
            {
                Assert.Equal("ESPACE\nCe message n'est pas encore détecté.", partie.Appeler("espace", "cap", cible));
            }
            Assert.Equal(0, navigation.indicatorDoodadObjId);

            Assert.Equal("ESPACE\nRepère posé sur Message n° 1 : Alpha, à 1.0 UA. C'est toi qui voles.", partie.Appeler("espace", "cap", "1"));
            // The marker holds the target's object id: 1 for message 1, 3 for the communicator and
            // 5 for the nearest wreck. Names match regardless of case and accents, and the plural
            // "EPAVES" is accepted.
            Assert.Equal(1, navigation.indicatorDoodadObjId);
            partie.Appeler("espace", "cap", "Communicateur", "spoil", "1");
            Assert.Equal(3, navigation.indicatorDoodadObjId);
            Assert.Equal("ESPACE\nRepère posé sur Épave de vaisseau : Alpha, à 1.3 UA. C'est toi qui voles.", partie.Appeler("espace", "cap", "EPAVES", "spoil", "1"));
            Assert.Equal(5, navigation.indicatorDoodadObjId);

            Assert.Equal("ESPACE\nObjet introuvable : 9", partie.Appeler("espace", "cap", "9"));
            Assert.Equal("ESPACE\nObjet introuvable : licorne", partie.Appeler("espace", "cap", "licorne", "spoil", "1"));
            // With the setting off, the request is refused and the previous marker (5) stays in
            // place.
            Rapport.RepereAutorise = false;
            Assert.Equal("ESPACE\nLe repère est désactivé dans les réglages.", partie.Appeler("espace", "cap", "1"));
            Assert.Equal(5, navigation.indicatorDoodadObjId);
        }

        [Fact]
        public void Recolter_SansSpoilRien_AvecSpoilCompteParSorte()
        {
            using var partie = new Partie();
            Assert.Equal("ESPACE\nCe message n'est pas encore détecté.", partie.Appeler("espace", "recolter", "1"));
            // Each kind of object gets three counts in this order: harvested, waiting for the
            // delay, nothing to take.
            string entete = "ESPACE (recolter=1 : outil de développement)\nPar sorte d'objet : récoltés, en attente du délai, rien à prendre.\n";
            Assert.Equal(entete + "  - Épave de vaisseau ; donne 3 × Débris, 1 × #101, délai 2 h : 2, 0, 0\n  - Communicateur ; donne 1 × Débris, délai 1 h : 1, 0, 0\n"
                + "  - Message cosmique : 0, 0, 2\n  - Astéroïde creux : 0, 0, 1\n", partie.Appeler("espace", "recolter", "1", "spoil", "1"));
            // A second harvest right after the first finds the two wrecks and the communicator
            // still inside their delays (2 h and 1 h), so their counts move from the first column
            // to the second.
            string ensuite = partie.Appeler("espace", "recolter", "1", "spoil", "1");
            Assert.Contains("  - Épave de vaisseau ; donne 3 × Débris, 1 × #101, délai 2 h : 0, 2, 0\n", ensuite);
            Assert.Contains("  - Communicateur ; donne 1 × Débris, délai 1 h : 0, 1, 0\n", ensuite);
        }
    }
}
