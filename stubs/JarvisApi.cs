// Stand-in for the voice mod that the plug-in hard-depends on (namespace JarvisDSP): its route
// table and its local HTTP server (GET /<route>?<query> answers the route's text, an unknown route
// 404), its translation (formats the French text), its voice (prints the sentence), and the few
// readings of the game that the plug-in borrows from it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace JarvisDSP
{
    public static class JarvisApi
    {
        private static readonly Dictionary<string, Func<Dictionary<string, string>, string>> routes = new Dictionary<string, Func<Dictionary<string, string>, string>>();
        private static HttpListener serveur;

        // Le mod montre l'aide dans /aide ; la doublure ne garde que la route.
        public static void AjouterRoute(string nom, Func<Dictionary<string, string>, string> route, string aide)
        {
            lock (routes)
            {
                routes[nom] = route;
            }
        }

        // Le texte de la route, ou null si elle n'existe pas.
        public static string Repondre(string nom, Dictionary<string, string> args)
        {
            Func<Dictionary<string, string>, string> route;
            lock (routes)
            {
                if (!routes.TryGetValue(nom, out route))
                {
                    return null;
                }
            }
            return route(args);
        }

        public static void Demarrer(int port = 8770)
        {
            serveur = new HttpListener();
            serveur.Prefixes.Add("http://127.0.0.1:" + port + "/");
            serveur.Start();
            var s = serveur;
            new Thread(() => Servir(s)) { IsBackground = true }.Start();
        }

        public static void Arreter() => serveur?.Close();

        private static void Servir(HttpListener s)
        {
            while (s.IsListening)
            {
                HttpListenerContext c;
                try
                {
                    c = s.GetContext();
                }
                catch (Exception)
                {
                    return; // serveur arrêté
                }
                string[] url = c.Request.RawUrl.Split(new[] { '?' }, 2);
                var q = HttpUtility.ParseQueryString(url.Length > 1 ? url[1] : "", Encoding.UTF8);
                var args = q.AllKeys.Where(k => k != null).ToDictionary(k => k, k => q[k]);
                string texte;
                try
                {
                    texte = Repondre(Uri.UnescapeDataString(url[0].Trim('/')), args);
                    c.Response.StatusCode = texte == null ? 404 : 200;
                    texte = texte ?? "Route inconnue : " + url[0];
                }
                catch (Exception ex)
                {
                    c.Response.StatusCode = 500;
                    texte = "ERREUR : " + ex.Message;
                }
                byte[] octets = Encoding.UTF8.GetBytes(texte);
                c.Response.ContentType = "text/plain; charset=utf-8";
                c.Response.ContentLength64 = octets.Length;
                c.Response.OutputStream.Write(octets, 0, octets.Length);
                c.Response.Close();
            }
        }

        public static string T(string texte, params object[] args) => args.Length == 0 ? texte : string.Format(texte, args);

        public static void Dire(string texte) => Console.WriteLine("[Voix] " + texte);

        public static string Nombre(double v) => Math.Round(v, 1).ToString(CultureInfo.InvariantCulture);

        public static string NomObjet(int id)
        {
            var item = LDB.items.Select(id);
            return item == null ? "#" + id : item.name;
        }

        public static IEnumerable<PlanetFactory> Usines() => GameMain.data == null ? Enumerable.Empty<PlanetFactory>() : GameMain.data.factories.Where(f => f != null);

        public static bool EnPartie() => GameMain.data != null;

        public static string DossierHistorique() => Path.Combine(GameConfig.gameDocumentFolder, "Jarvis");
    }
}
