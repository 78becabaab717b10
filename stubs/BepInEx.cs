// Stand-in for BepInEx (the game's plug-in loader): the plug-in base class with its logger, the
// plug-in attributes, the loader's paths, and in BepInEx.Bootstrap the loader's part.
using System;
using System.Reflection;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            Name = name;
        }

        // Le nom du plug-in, que son journal porte.
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2,
        }

        // La doublure du chargeur ne vérifie pas les dépendances : l'hôte charge le mod de voix avant.
        public BepInDependency(string guid, DependencyFlags flags)
        {
        }
    }

    public abstract class BaseUnityPlugin
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info == null ? GetType().Name : info.Name);
        }

        protected ManualLogSource Logger { get; }
    }

    public static class Paths
    {
        // Le dossier BepInEx du jeu, qui tient LogOutput.log ; l'hôte le fixe.
        public static string BepInExRootPath { get; set; }
    }
}

namespace BepInEx.Logging
{
    // Écrit sur la console, comme la console du chargeur : niveau, source, message.
    public class ManualLogSource
    {
        private readonly string source;

        public ManualLogSource(string source)
        {
            this.source = source;
        }

        public void LogInfo(object data) => Console.WriteLine("[Info   :" + source + "] " + data);

        public void LogWarning(object data) => Console.WriteLine("[Warning:" + source + "] " + data);
    }
}

namespace BepInEx.Bootstrap
{
    // Le chargeur : crée le plug-in puis appelle son Awake (privé), comme au lancement du jeu.
    public static class Chainloader
    {
        public static T LoadPlugin<T>() where T : BaseUnityPlugin
        {
            var plugin = Activator.CreateInstance<T>();
            var awake = typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            awake?.Invoke(plugin, null);
            return plugin;
        }
    }
}
