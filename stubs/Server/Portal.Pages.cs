// Stand-in for the web app's pages that the desktop app opens in WebPageForm: the games and
// lessons hub (/hry) and the clubs (/kluby). The games themselves live off the app's origin, as
// real games do: their links lead to http://localhost:PORT/hra/…, which this server also serves.
using System.Linq;
using System.Net;

namespace MiviRia.Server
{
    internal partial class Portal
    {
        /// <summary>Address, name and description of each game and lesson.</summary>
        private static readonly string[][] Games =
        {
            new[] { "pexeso", "Pexeso", "Hra: najděte dvojice stejných obrázků." },
            new[] { "krizovka", "Křížovka", "Hra: doplňte slova podle nápovědy." },
            new[] { "sudoku", "Sudoku", "Hra: doplňte čísla 1 až 9 do mřížky." },
            new[] { "lekce-fotky", "Lekce: Jak poslat fotku rodině", "Lekce krok za krokem: vzkaz s fotografií na zdi." },
            new[] { "lekce-bezpecnost", "Lekce: Bezpečně na internetu", "Lekce: jak poznat podvodný e-mail a telefonát." },
        };

        /// <summary>Address, name and description of each club.</summary>
        private static readonly string[][] Clubs =
        {
            new[] { "zahradkari", "Klub zahrádkářů", "Rady k pěstování, výměna semínek a fotky ze zahrádek." },
            new[] { "ctenari", "Čtenářský klub", "Každý měsíc jedna kniha a povídání o ní." },
            new[] { "vareni", "Vaříme s babičkou", "Osvědčené recepty a tipy do kuchyně." },
        };

        /// <summary>Answers /hry, /kluby, /kluby/… and /hra/…; false for any other path.</summary>
        private bool Page(Call call, string path)
        {
            if (call.Method != "GET") return false;
            string gamesOrigin = server.BaseUrl.Replace("127.0.0.1", "localhost");
            if (path == "/hry") { call.Html(200, "Hry a lekce", List("Hry a lekce", Games, gamesOrigin + "/hra/")); return true; }
            if (path == "/kluby") { call.Html(200, "Kluby", List("Kluby", Clubs, "/kluby/")); return true; }
            string[] item = path.StartsWith("/hra/") ? Find(Games, path.Substring(5)) : path.StartsWith("/kluby/") ? Find(Clubs, path.Substring(7)) : null;
            if (item == null) return false;
            call.Html(200, item[1], "<h1>" + WebUtility.HtmlEncode(item[1]) + "</h1><p>" + WebUtility.HtmlEncode(item[2]) + "</p>");
            return true;
        }

        private static string[] Find(string[][] items, string id)
        {
            return items.FirstOrDefault(i => i[0] == id);
        }

        private static string List(string heading, string[][] items, string linkBase)
        {
            return "<h1>" + heading + "</h1><ul>" + string.Concat(items.Select(i =>
                "<li><a href=\"" + linkBase + i[0] + "\">" + WebUtility.HtmlEncode(i[1]) + "</a> – " + WebUtility.HtmlEncode(i[2]) + "</li>")) + "</ul>";
        }
    }
}
