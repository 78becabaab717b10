// Stand-in for the voice mod's toolbox classes (namespace JarvisDSP) that the plug-in hands routes
// on to. They are the voice mod's own work: each answers one line naming the call and the values
// it received, and does nothing in the game.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace JarvisDSP
{
    internal static class Appel
    {
        internal static string Ligne(string nom, params object[] valeurs) => nom + "(" + string.Join(", ", valeurs.Select(Texte)) + ")";

        private static string Texte(object v)
        {
            if (v is Dictionary<string, string> d)
            {
                return "{" + string.Join(", ", d.OrderBy(x => x.Key).Select(x => x.Key + "=" + x.Value)) + "}";
            }
            return v is string s ? "\"" + s + "\"" : System.Convert.ToString(v, CultureInfo.InvariantCulture);
        }
    }

    public static class Planete
    {
        public static string Decrire(string nom) => Appel.Ligne("Planete.Decrire", nom);

        public static string Gisement(int gisement) => Appel.Ligne("Planete.Gisement", gisement);
    }

    public static class Recherches
    {
        public static string Decrire() => Appel.Ligne("Recherches.Decrire");
    }

    public static class Chantier
    {
        public static string Foreuse(Dictionary<string, string> args) => Appel.Ligne("Chantier.Foreuse", args);

        public static string Poser(Dictionary<string, string> args) => Appel.Ligne("Chantier.Poser", args);

        public static string Fantomes(Dictionary<string, string> args) => Appel.Ligne("Chantier.Fantomes", args);
    }

    public static class Exploiter
    {
        public static string Betonner(Dictionary<string, string> args, bool tout) => Appel.Ligne("Exploiter.Betonner", args, tout);

        public static string Peindre(Dictionary<string, string> args) => Appel.Ligne("Exploiter.Peindre", args);

        public static string Blocs(Dictionary<string, string> args) => Appel.Ligne("Exploiter.Blocs", args);

        public static string Lignes(Dictionary<string, string> args) => Appel.Ligne("Exploiter.Lignes", args);

        public static string Surveiller(Dictionary<string, string> args) => Appel.Ligne("Exploiter.Surveiller", args);

        public static string Geothermie(Dictionary<string, string> args) => Appel.Ligne("Exploiter.Geothermie", args);
    }

    public static class MechaCortex
    {
        public static string Lire(Dictionary<string, string> args) => Appel.Ligne("MechaCortex.Lire", args);
    }

    public static class Rapport
    {
        // Réglage du mod : le repère de navigation est permis tant que le joueur ne l'a pas coupé.
        public static bool RepereAutorise = true;

        public static string Fiche(string quoi, string nom) => Appel.Ligne("Rapport.Fiche", quoi, nom);

        public static string ArbreUI(string chemin, int profondeur, string type, bool fenetres, bool actifs, bool textes) => Appel.Ligne("Rapport.ArbreUI", chemin, profondeur, type, fenetres, actifs, textes);

        public static string Raser(bool evacuer) => Appel.Ligne("Rapport.Raser", evacuer);

        public static string RaserBilan() => Appel.Ligne("Rapport.RaserBilan");
    }
}
