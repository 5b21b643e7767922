// Stato in memoria dello stand-in dell'API AsteCrawler (vedi Program.cs).
using APIModels.Aste;
using APIModels.Aste.Allegati;
using APIModels.Aste.Ricerca;
using APIModels.Aste.Ricerca.Response;
using APIModels.CYNOREN;
using APIModels.GAC;
using APIModels.Idealista;
using APIModels.User;
using IdealistaApi.Models.Get;
using System.Text.Json;

namespace AsteCrawler.Api
{
    /// <summary>Un'inserzione del catalogo: il riepilogo della ricerca e l'annuncio completo.</summary>
    public class Inserzione
    {
        public AstaResponseData Riepilogo { get; set; }
        public AnnuncioAsta Annuncio { get; set; }
        public List<string> DettagliVendita { get; set; }
    }

    public class ApiStore
    {
        private class FileCatalogo
        {
            public List<Inserzione> Aste { get; set; }
            public List<Contact> Contatti { get; set; }
        }

        private readonly Dictionary<DateTime, GacMetricsVm> metriche = new();

        public ApiStore(string catalogoPath, UserModelResource admin)
        {
            var catalogo = JsonSerializer.Deserialize<FileCatalogo>(File.ReadAllText(catalogoPath));
            Catalogo = catalogo.Aste;
            Contatti = catalogo.Contatti;
            Users.Add(admin);
        }

        public List<Inserzione> Catalogo { get; }
        public List<Contact> Contatti { get; }
        public List<UserModelResource> Users { get; } = new();
        public Dictionary<Guid, Asta> AsteSalvate { get; } = new();
        public List<(Guid Id, DateTime Data)> Pubblicazioni { get; } = new();
        public Dictionary<Guid, (byte[] Content, string ContentType)> Files { get; } = new();
        public List<RicercaAsteGiudiziarie> Ricerche { get; } = new();
        public List<AbbonamentoVm> Abbonamenti { get; } = new();
        public SettingVm Setting { get; set; } = new();
        public IdealistaConnectionVm Connessione { get; set; } = new();

        /// <summary>Aggiorna le metriche del giorno corrente.</summary>
        public void Conta(Action<GacMetricsVm> aggiorna)
        {
            lock (metriche)
            {
                var oggi = DateTime.Today;
                if (!metriche.TryGetValue(oggi, out var giorno))
                {
                    metriche[oggi] = giorno = new GacMetricsVm { Giorno = oggi };
                }
                aggiorna(giorno);
            }
        }

        /// <summary>Metriche per giorno; le aste scadute contano nel giorno della loro udienza.</summary>
        public List<GacMetricsVm> Metriche()
        {
            lock (metriche)
            {
                var giorni = metriche.Values.ToDictionary(m => m.Giorno, m => new GacMetricsVm
                {
                    Giorno = m.Giorno,
                    NumeroRicerche = m.NumeroRicerche,
                    RisultatiRicerche = m.RisultatiRicerche,
                    AsteCreate = m.AsteCreate,
                    AstePubblicate = m.AstePubblicate,
                    AsteAggiornate = m.AsteAggiornate
                });
                foreach (var asta in AsteSalvate.Values.Where(a => AggiornaScadenza(a).Scaduta && a.AnnuncioAsta.Vendita.DataOraUdienza != default))
                {
                    var giorno = asta.AnnuncioAsta.Vendita.DataOraUdienza.Date;
                    if (!giorni.ContainsKey(giorno))
                    {
                        giorni[giorno] = new GacMetricsVm { Giorno = giorno };
                    }
                    giorni[giorno].AsteScadute++;
                }
                return giorni.Values.OrderBy(m => m.Giorno).ToList();
            }
        }

        public AstaResponseData Riepilogo(Inserzione inserzione, Guid searchId)
        {
            var riepilogo = Copia(inserzione.Riepilogo);
            riepilogo.SearchId = searchId;
            var giorni = ((riepilogo.DataUdienza ?? DateTime.MinValue) - DateTime.Now).TotalDays;
            riepilogo.Semaforo = giorni < 0 ? new Semaforo { Color = "red", Descrizione = "Udienza passata" }
                : giorni <= 30 ? new Semaforo { Color = "orange", Descrizione = "Udienza entro 30 giorni" }
                : new Semaforo { Color = "green", Descrizione = "Udienza oltre 30 giorni" };
            return riepilogo;
        }

        public Asta AstaCompleta(Inserzione inserzione) => AggiornaScadenza(new Asta
        {
            IdAsta = inserzione.Riepilogo.IdAsta,
            AnnuncioAsta = Copia(inserzione.Annuncio),
            DettagliVendita = inserzione.DettagliVendita.ToList(),
            Foto = new List<FotoAsta>()
        });

        public static Asta AggiornaScadenza(Asta asta)
        {
            asta.Scaduta = asta.AnnuncioAsta?.Vendita != null && asta.AnnuncioAsta.Vendita.DataOraUdienza < DateTime.Now;
            return asta;
        }

        /// <summary>Salva la ricerca; per un comune già salvato sovrascrive date, prezzo e risultati.</summary>
        public void SalvaRicerca(RicercaAsteGiudiziarie ricerca)
        {
            lock (Ricerche)
            {
                var index = Ricerche.FindIndex(r => string.Equals(r.Comune, ricerca.Comune, StringComparison.OrdinalIgnoreCase));
                if (index < 0)
                {
                    Ricerche.Add(ricerca);
                }
                else
                {
                    ricerca.Results ??= Ricerche[index].Results;
                    Ricerche[index] = ricerca;
                }
            }
        }

        /// <summary>Legge l'asta multipart ("asta" JSON e "files"); le foto caricate sono servite da /files/{id}.</summary>
        public async Task<Asta> LeggiAsta(HttpRequest request)
        {
            var form = await request.ReadFormAsync();
            var asta = JsonSerializer.Deserialize<Asta>(form["asta"].ToString(), JsonSerializerOptions.Web);
            asta.Foto ??= new List<FotoAsta>();
            foreach (var file in form.Files)
            {
                using var content = new MemoryStream();
                await file.CopyToAsync(content);
                var id = Guid.NewGuid();
                Files[id] = (content.ToArray(), file.ContentType);

                var url = $"{request.Scheme}://{request.Host}/files/{id}";
                var foto = asta.Foto.FirstOrDefault(f => f.Name == file.FileName && f.Url?.StartsWith("data:") == true);
                if (foto == null)
                {
                    asta.Foto.Add(foto = new FotoAsta { Name = file.FileName });
                }
                foto.Url = foto.FilePath = url;
            }
            return asta;
        }

        public List<UserModelResource> FiltraUtenti(IQueryCollection query)
        {
            bool Corrisponde(string valore, string chiave) =>
                query[chiave].Count == 0 || query[chiave].Any(f => valore?.Contains(f, StringComparison.OrdinalIgnoreCase) == true);
            return Users.Where(u => Corrisponde(u.Email, "Email") && Corrisponde(u.UserName, "UserName")).ToList();
        }

        public static UserModelResource SenzaPassword(UserModelResource user) =>
            new() { Id = user.Id, Email = user.Email, UserName = user.UserName };

        private static T Copia<T>(T valore) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(valore));
    }
}
