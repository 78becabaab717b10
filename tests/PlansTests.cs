/*
 * Tests the "plans" route, which writes text files for the AI under the blueprint folder. These
 * are a plan of the current planet, a relief grid per planet, the state of the Dyson spheres and a
 * layout sheet per planet. "quoi" picks one part: planete, relief, spheres or fiches. Without it
 * every part is written, and an unknown value writes nothing and returns only the header line.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace JarvisCortex.Tests
{
    public class PlansTests
    {
        private static string Dossier => Path.Combine(GameConfig.blueprintFolder, "99 IA", "Essai");

        [Fact]
        public void Plans_Tout_EcritLePlanLeReliefEtLaFiche()
        {
            using var partie = new Partie();
            string rapport = partie.Appeler("plans");
            Assert.StartsWith("PLANS POUR CLAUDE : " + Dossier + "\nPlan du jeu : Terre Rouge, 7 bâtiments, 7 dans le plan, ", rapport);
            Assert.Contains(" ms -> Terre Rouge.txt\nRelief de Terre Rouge : sol de -4 à 4 m, 44 % sous le liquide, 5 % modifié -> Relief - Terre Rouge.txt\n"
                + "Relief de Lune Grise : sol de 0 à 2 m, 0 % sous le liquide, 0 % modifié -> Relief - Lune Grise.txt\n", rapport);
            // The answer ends with the spheres and sheets parts, so they come after the plan and
            // reliefs.
            Assert.EndsWith("Sphères : 1, état dans « Sphères - état.txt »\nFiches d'implantation : 1 planètes\n", rapport);
            Assert.Contains("Toute la planète Terre Rouge (partie Essai), 7 bâtiments.", File.ReadAllText(Path.Combine(Dossier, "Terre Rouge.txt")));
            Assert.True(File.Exists(Path.Combine(Dossier, "Relief - Terre Rouge.txt")));
            Assert.True(File.Exists(Path.Combine(Dossier, "Fiche - Terre Rouge.txt")));
            // Only the two planets listed above get a relief file; there is none for Géante.
            Assert.False(File.Exists(Path.Combine(Dossier, "Relief - Géante.txt")));
            Assert.Equal("PLANS POUR CLAUDE : " + Dossier + "\n", partie.Appeler("plans", "quoi", "autre"));
        }

        [Fact]
        public void Relief_45LignesDe90Valeurs_AvecLeResume()
        {
            using var partie = new Partie();
            Assert.Equal("PLANS POUR CLAUDE : " + Dossier + "\nRelief de Lune Grise : sol de 0 à 2 m, 0 % sous le liquide, 0 % modifié -> Relief - Lune Grise.txt\n",
                partie.Appeler("plans", "quoi", "relief"));
            var lignes = File.ReadAllLines(Path.Combine(Dossier, "Relief - Lune Grise.txt"));
            // The first line is the summary and the second gives the radius and liquid; the grid
            // starts at the fourth line.
            Assert.Equal("Résumé : sol de 0.1 à 2 m, moyenne 1.3 m, 0 % sous le liquide, 0 % modifié (fondations, terrassement ou trous de la Nuée)", lignes[0]);
            Assert.Equal("RELIEF de Lune Grise : rayon 100 m, sans liquide", lignes[1]);
            var grille = lignes.Skip(3).ToList();
            // 45 rows run from 88N to 88S in 4-degree steps: 22 northern rows, then the equator at
            // index 22, then 22 southern rows. Each row has 90 values after " : ".
            Assert.Equal(45, grille.Count);
            Assert.All(grille, l => Assert.Equal(90, l.Split(" : ")[1].Split(' ').Length));
            Assert.StartsWith("88N : 0.1 0.1", grille[0]);
            Assert.StartsWith("0N : 2 2", grille[22]);
            Assert.StartsWith("88S : ", grille[44]);
            partie.Appeler("plans", "quoi", "planete");
            // Writing the planet part again leaves Terre Rouge's relief in place, and that planet
            // has ground under liquid; its grid contains values with a "~" prefix such as "~-4".
            Assert.Contains(" ~-4 ", File.ReadAllText(Path.Combine(Dossier, "Relief - Terre Rouge.txt")));
        }

        [Fact]
        public void Spheres_EtatParCouche()
        {
            using var partie = new Partie();
            Assert.EndsWith("\nSphères : 1, état dans « Sphères - état.txt »\n", partie.Appeler("plans", "quoi", "spheres"));
            // The state file gives each star its number of layers, sail orbits and sails in
            // flight. For each layer it gives the radius, counts and build percentages, and it
            // names the per-star plan file.
            Assert.EndsWith("\n\n== Alpha : 1 couche(s), 1 orbite(s) de voiles, 80 voiles en vol (environ)\n"
                + "- couche 1 : rayon 8 km, 2 nœuds (structure 75 %), 1 cadres (25 %), 1 coques (cellules 50 %)\n  plan : Sphère - Alpha.txt\n",
                File.ReadAllText(Path.Combine(Dossier, "Sphères - état.txt")));
            Assert.True(File.Exists(Path.Combine(Dossier, "Sphère - Alpha.txt")));
        }

        [Fact]
        public void Fiche_MachinesParStationLaPlusProche_EtHorsBloc()
        {
            using var partie = new Partie();
            Assert.EndsWith("\nFiches d'implantation : 1 planètes\n", partie.Appeler("plans", "quoi", "fiches"));
            string fiche = File.ReadAllText(Path.Combine(Dossier, "Fiche - Terre Rouge.txt"));
            // Each machine is listed under its nearest station. Machines farther than 120 m from
            // every station go into a separate "Hors bloc" group. Here the four assemblers split
            // as 1 under the planetary station, 2 under the interstellar one and 1 out of range.
            Assert.EndsWith("\n7 bâtiments. Par type : Assembleur 4, Station logistique interstellaire 1, Station logistique planétaire 1, Laboratoire 1\n\n"
                + "[Station planétaire 2] 30° N 0° E\n  échange : Engrenage (planète : demande)\n  machines autour : Assembleur : sans recette x1, Labo : recherche x1\n"
                + "[Station interstellaire 1] 0° N 0° E\n  échange : Minerai de fer (planète : fournit, galaxie : demande) ; Engrenage (stock)\n"
                + "  machines autour : Assembleur : Engrenage x2\n[Hors bloc : à plus de 120 m d'une station]\n  Assembleur : Engrenage x1\n", fiche);
        }

        [Fact]
        public void Plans_HorsPlanete_LeDit_EtReliefDeLEtoile()
        {
            using var partie = new Partie();
            // With no current planet, only the plan is refused, and reliefs are still written for
            // both planets.
            GameMain.localPlanet = null;
            string rapport = partie.Appeler("plans", "quoi", "planete");
            Assert.Contains("\nPlan du jeu : impossible ici. Il faut être posé sur une planète qui a des bâtiments.\nRelief de Terre Rouge : ", rapport);
            Assert.Contains("\nRelief de Lune Grise : ", rapport);
        }
    }
}
