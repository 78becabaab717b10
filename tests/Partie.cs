/*
 * Test fixture used by every test class. It builds the sample world in a new temp folder, resets
 * plug-in state, redirects the console and loads the plug-in. Dispose restores the console and
 * deletes the folder. Test parallelization is turned off because the game, the plug-in and the
 * console are static and shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Bootstrap;
using JarvisDSP;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JarvisCortex.Tests
{
    // Une petite partie (celle de l'hôte d'exemple) dans un dossier neuf, le plug-in chargé par le
    // chargeur, et ce qu'il écrit sur la console.
    public sealed class Partie : IDisposable
    {
        public readonly string Dossier = Path.Combine(Path.GetTempPath(), "jarvis-cortex-" + Guid.NewGuid().ToString("N"));
        private readonly StringWriter console = new StringWriter();
        private readonly TextWriter ancienne = Console.Out;

        public Partie()
        {
            Exemple.Monde.Construire(Dossier);
            Rapport.RepereAutorise = true;
            // Sets the private static "enLigne" field to DateTime.MinValue so each test starts as
            // if Cortex had never come online.
            typeof(JarvisCortex).GetField("enLigne", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, DateTime.MinValue);
            // The redirect comes before Charger so the log lines from the first load are captured.
            Console.SetOut(console);
            Charger();
        }

        public string Sortie => console.ToString();

        public void Charger() => Chainloader.LoadPlugin<JarvisCortex>();

        public string Appeler(string route, params string[] clesValeurs)
        {
            var args = new Dictionary<string, string>();
            // Arguments come as key, value pairs, so clesValeurs must have an even length; a
            // repeated key keeps its last value.
            for (int i = 0; i < clesValeurs.Length; i += 2)
            {
                args[clesValeurs[i]] = clesValeurs[i + 1];
            }
            return JarvisApi.Repondre(route, args);
        }

        public void Dispose()
        {
            Console.SetOut(ancienne);
            Directory.Delete(Dossier, true);
        }
    }
}
