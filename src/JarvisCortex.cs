/*
 * Registers the AI bridge's HTTP-style routes on the shared JarvisApi server when the plugin
 * wakes, then prepares the AI folder. Most routes pull trimmed query values through Arg and hand
 * them to the helper classes. A few route handlers are passed as method groups and receive the raw
 * argument dictionary. The only state shared between routes is the static enLigne timestamp: the
 * guide route sets it and the branche route reads it, so branche reports "non" until guide has
 * been called once.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using JarvisDSP;

namespace JarvisCortex
{
    // Jarvis Cortex : la passerelle de l'IA. Il ajoute ses routes au serveur de
    // Jarvis Voice Command (la caisse à outils JarvisDSP) ; ce qui écrit dans la
    // partie attend toujours le « oui » du joueur.
    [BepInPlugin("galmetor.dsp.jarvis.cortex", "Jarvis Cortex - Dyson Sphere Program", "0.3.0")]
    [BepInDependency("galmetor.dsp.jarvis", BepInDependency.DependencyFlags.HardDependency)]
    public class JarvisCortex : BaseUnityPlugin
    {
        /// <summary>
        /// When guide last announced itself online. MinValue means guide has not run since the game
        /// loaded. It is refreshed only when more than ten minutes have passed, so guide calls at
        /// 0, 5 and 12 minutes reset it at 0 and 12; a branche call at 14 then reports 2.
        /// </summary>
        private static DateTime enLigne = DateTime.MinValue;

        /// <summary>
        /// Missing keys come back as "" rather than null, so callers compare against "" and
        /// int.TryParse simply fails. Values are trimmed, so " 3 " parses as 3.
        /// </summary>
        private static string Arg(Dictionary<string, string> args, string cle)
        {
            string valeur;
            // TryGetValue is used so that an absent key yields the empty string instead of
            // throwing.
            if (!args.TryGetValue(cle, out valeur))
            {
                return "";
            }
            return valeur.Trim();
        }

        private void Awake()
        {
            JarvisApi.AjouterRoute("guide", args =>
            {
                // On the first call, Now minus MinValue is far beyond ten minutes, so the first
                // guide request always speaks. Later calls speak only after a ten-minute gap. The
                // guide text is returned every time.
                if (DateTime.Now - enLigne > TimeSpan.FromMinutes(10d))
                {
                    enLigne = DateTime.Now;
                    JarvisApi.Dire(JarvisApi.T("Cortex en ligne."));
                }
                return Guide.Texte;
            }, "/guide : (Cortex) À LIRE EN PREMIER par une IA : qui fait quoi, comment interroger la partie, règles, outils par besoin");

            JarvisApi.AjouterRoute("planete", args =>
            {
                int gisement;
                // Both a missing and a non-numeric gisement fail to parse, so gisement=abc falls
                // back to describing the planet named by nom. Only a valid integer selects the
                // per-vein detail.
                return !int.TryParse(Arg(args, "gisement"), out gisement) ? Planete.Decrire(Arg(args, "nom")) : Planete.Gisement(gisement);
            }, "/planete?nom= : (Cortex) la planète pour construire : gisements (où, exploités, courant), centrales, stations, foreuses vides, trous de bases rasées ; ?gisement=n : ses filons un par un");

            JarvisApi.AjouterRoute("recherches", args => Recherches.Decrire(), "/recherches : (Cortex) où en est le joueur : stade (avant ou après les cubes blancs), matrices, recherches faites, améliorations, en cours, suivantes");

            // Here and for the other method-group routes, the handler receives the dictionary
            // untrimmed and does its own parsing.
            JarvisApi.AjouterRoute("foreuse", Chantier.Foreuse, "/foreuse?gisement=n[&objet=] : (Cortex) meilleure place et angle d'une foreuse pour prendre le plus du gisement, puis la suite (la tourner ou la déplacer)");

            JarvisApi.AjouterRoute("fantome", Chantier.Poser, "/fantome?objet=&lat=&lon=&angle= : (Cortex) pose un fantôme de bâtiment (degrés, nord et est positifs) ; les drones attendent le « oui » du joueur");

            JarvisApi.AjouterRoute("fantomes", Chantier.Fantomes, "/fantomes : (Cortex) fantômes du chantier en attente ; valider=1 seulement sur le « oui » du joueur, annuler=1 les retire, tous=1 tout ce qui est autour");

            JarvisApi.AjouterRoute("beton", args => Exploiter.Betonner(args, true), "/beton?couleur=&zone=1&repeindre=0 : (Cortex) bétonne toute la planète : couleur (nom ou numéro de palette, sinon celle de l'outil du mécha), zone=1 = production en jaune, fondations des stations et coffres de la planète puis du mécha ; dit le coût puis attend le « oui » ; fin=1 arrête ; etat=1 = où on en est (lecture seule). ÉCRIT dans la partie : seulement sur ordre du joueur");

            JarvisApi.AjouterRoute("dire", args =>
            {
                string texte;
                // A missing key and a text made only of spaces are both refused before anything is
                // spoken.
                if (!args.TryGetValue("texte", out texte) || texte.Trim() == "")
                {
                    return "REFUS : texte= (la phrase à dire en jeu).";
                }
                // Long input is cut to its first 400 characters; a 450-character text is spoken
                // and echoed as 400. The reply repeats the cut text, not the original.
                if (texte.Length > 400)
                {
                    texte = texte.Substring(0, 400);
                }
                // The player-supplied sentence is spoken as given, without the T call that the
                // guide announcement goes through.
                JarvisApi.Dire(texte);
                return "DIT (voix de Cortex) : " + texte;
            }, "/dire?texte= : (Cortex) la voix de Cortex (une autre voix que Jarvis) dit cette phrase dans le jeu ; court, sans mise en forme ; seulement ce qui sert au joueur (pas la conversation)");

            JarvisApi.AjouterRoute("branche", args =>
            {
                // The cast truncates: 9.9 minutes since the last reset reports 9. The value
                // measures time since guide last refreshed enLigne, not since its first call.
                if (enLigne != DateTime.MinValue)
                {
                    return "BRANCHE|oui|" + (int)(DateTime.Now - enLigne).TotalMinutes;
                }
                return "BRANCHE|non";
            }, "");

            JarvisApi.AjouterRoute("peindre", Exploiter.Peindre, "/peindre?lat=&lon=&rayon=&couleur= : (Cortex) repeint gratuitement les fondations déjà posées dans un cercle (rayon en m). ÉCRIT dans la partie : seulement sur ordre du joueur");

            JarvisApi.AjouterRoute("blocs", Exploiter.Blocs, "/blocs : (Cortex) blocs de production de la planète (tout ce qui est relié par tapis et trieurs, bordé par les tours) : par défaut le bus des bâtiments (avec ses tours et ses distributeurs) en rouge et le bloc des fondations (avec ses coffres) en jaune ; voir=1 = la liste seulement (lecture seule), max= ; zone=latMin;latMax;lonMin;lonMax = les groupes reliés d'une zone (lecture seule) ; rouge=, jaune=, tous=1 (tous les blocs) ; sinon annonce puis « oui ». ÉCRIT dans la partie (couleur des fondations déjà posées, gratuit) : seulement sur ordre du joueur");

            JarvisApi.AjouterRoute("lignes", Exploiter.Lignes, "/lignes?objet= : (Cortex) qui livre qui entre planètes pour un objet (nom ou numéro, 2207 = accumulateur chargé) : offres et demandes à distance, stock, portée des vaisseaux, départ minimum, vaisseaux, distorsion ; pour chaque demande, les offres qui l'atteignent ou non (lecture seule)");

            JarvisApi.AjouterRoute("surveiller", Exploiter.Surveiller, "/surveiller?planete=&station=&objet= : (Cortex) Jarvis suit le stock de cet objet dans cette tour (station = numéro de /lignes ; planète : défaut où l'on est) et l'annonce tout seul à moitié (temps restant d'après ce qui arrive vraiment) puis « tour pleine » ; sans objet = la liste, avec débit et temps restant ; retirer=1. Lecture seule");

            JarvisApi.AjouterRoute("mecha", MechaCortex.Lire, "/mecha : (Cortex) design du mécha appliqué et dans l'éditeur (poids, consommation, résistance calculés par le jeu ; résistance = points de vie max, consommation = coefficient d'énergie), armure os par os, matériaux du jeu (coût, solidité, densité) et pour chacun « tout ce design dans ce matériau » (sur une copie), plans disponibles. guide=1 = tout le savoir (formules du jeu, structure, règles) À LIRE D'ABORD ; etapes=<n° de matériau>[&budget=] = ordre d'amélioration os par os selon le stock ; creer=<n°>&nom=[&etapes=k] ; peindre=<empl.>:#RRGGBB,...&nom=[&zone=&de=&vers=] ; ouvrir=1 = ouvre l'éditeur (jeu en pause) ; charger=<nom> = charge un plan dans l'éditeur SANS l'appliquer (appliquer = clic du joueur)");

            JarvisApi.AjouterRoute("geothermie", Exploiter.Geothermie, "/geothermie : (Cortex) centrales géothermiques de la planète où l'on est : force (le % affiché en posant), force recalculée, gêne, MW ; carte=1 = la lave : places libres et leur force (lecture seule)");

            JarvisApi.AjouterRoute("fiche", args => Rapport.Fiche(Arg(args, "quoi"), Arg(args, "nom")), "/fiche?quoi=recettes|batiments|objets&nom= : (Cortex, aussi au menu) chiffres de la version installée (long : à enregistrer dans un fichier, pas à lire en entier)");

            JarvisApi.AjouterRoute("ui", args =>
            {
                int profondeur;
                // Depth defaults to 3 when it is absent or not an integer. Each flag is true only
                // for exactly "1" after trimming, so "true" or "yes" count as false.
                return Rapport.ArbreUI(Arg(args, "chemin"), int.TryParse(Arg(args, "profondeur"), out profondeur) ? profondeur : 3, Arg(args, "type"), Arg(args, "fenetres") == "1", Arg(args, "actifs") == "1", Arg(args, "textes") == "1");
            }, "/ui?chemin=&profondeur= : (Cortex) arbre d'une fenêtre du jeu (défaut : les options). fenetres=1 = les fenêtres ouvertes ; type=UIxxx = cette fenêtre ; actifs=1 = sans ce qui est caché ; textes=1 = seulement les textes visibles, en entier (lire une fenêtre comme le joueur). Lecture seule");

            JarvisApi.AjouterRoute("erreurs", args => IA.Erreurs(Arg(args, "n")), "/erreurs?n=10 : (Cortex) erreurs du journal de BepInEx depuis le lancement du jeu, la plus récente en haut ; [Jarvis] = elles citent Jarvis");

            // Any non-empty etat, even etat=0, returns the last report instead of starting a new
            // one. evacuer is on only for "1".
            JarvisApi.AjouterRoute("raser", args => Arg(args, "etat") != "" ? Rapport.RaserBilan() : Rapport.Raser(Arg(args, "evacuer") == "1"), "/raser : (Cortex) démonte tout sur la planète où l'on est, sauf les stations logistiques, le pod de départ et les entrepôts et réservoirs pleins ; DEUX « oui » du JOUEUR (ÉCRIT dans la partie) ; ce qui ne rentre pas dans l'inventaire va dans des entrepôts et des réservoirs posés à côté ; evacuer=1 = puis les ressources partent dans des stations interstellaires « Temporaire » (télépourvoyeur) ; etat=1 = dernier bilan");

            // Precedence is recolter=1 first, then a non-empty cap, then the plain listing. spoil
            // is read the same way, exactly "1", in every branch.
            JarvisApi.AjouterRoute("espace", args => Arg(args, "recolter") == "1" ? Espace.Recolter(Arg(args, "spoil") == "1") : Arg(args, "cap") != "" ? Espace.Cap(Arg(args, "cap"), Arg(args, "spoil") == "1") : Espace.Lire(Arg(args, "spoil") == "1"), "/espace : (Cortex) messages cosmiques de la galaxie : combien, lesquels tu as détectés ou trouvés, où, à quelle distance ; cap=n = repère sur le message n (détecté) ; spoil=1 = tout montrer, même ce qui n'est pas trouvé, et recolter=1&spoil=1 = récolter toutes les décorations de l'espace : seulement si le joueur le demande");

            JarvisApi.AjouterRoute("plans", args => Plans.Faire(Arg(args, "quoi")), "/plans?quoi= : (Cortex) écrit pour l'IA des fichiers dans le dossier des plans, « 99 IA\\<partie> » : le plan de la planète où l'on est et son relief, le relief des autres planètes de l'étoile (pas les géantes gazeuses), les sphères de Dyson (plans et état par couche), une fiche d'implantation par planète (bâtiments, stations, machines autour) ; quoi=planete|relief|spheres|fiches = une partie seulement");

            JarvisApi.AjouterRoute("voix", args => IA.Voix(Arg(args, "jours"), Arg(args, "detail")), "/voix?jours=7 : (Cortex) ce que la voix a compris jour par jour (phrases, score moyen, sous le seuil), commandes les moins bien comprises ; detail=1 = les phrases sous le seuil");

            // The routes are all registered above this point, so a failure preparing the folder
            // only logs a warning. The server keeps answering, and Awake still reaches its final
            // log line.
            try
            {
                Logger.LogInfo("Dossier de l'IA : " + IA.PreparerDossier());
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Dossier de l'IA : " + ex.Message);
            }
            // This line is fixed text; it is not built from the routes registered above.
            Logger.LogInfo("Jarvis Cortex prêt : /guide /erreurs /voix /planete /recherches /foreuse /fantome /fantomes /beton /peindre /fiche /ui");
        }
    }
}
