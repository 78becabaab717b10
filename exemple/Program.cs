// Hôte d'exemple : fait la part du jeu (une petite partie chargée), démarre le serveur du mod de
// voix, puis charge le plug-in comme le chargeur de BepInEx. Sert jusqu'à l'arrêt (Ctrl+C).
using System;
using System.IO;
using System.Threading;
using BepInEx.Bootstrap;
using JarvisDSP;

namespace Exemple
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string dossier = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "jarvis-cortex"));
            Monde.Construire(dossier);
            JarvisApi.Demarrer();
            Chainloader.LoadPlugin<JarvisCortex.JarvisCortex>();
            Console.WriteLine("Partie « " + GameMain.gameName + " » sous " + dossier + " ; routes sur http://127.0.0.1:8770/ (Ctrl+C pour arrêter)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
