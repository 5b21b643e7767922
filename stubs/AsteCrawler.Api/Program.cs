// Stand-in dell'API AsteCrawler (il back end reale non è in questo repository).
// Server ASP.NET Core minimale, in memoria, su loopback (URL in appsettings.json): risponde a ogni
// endpoint che i servizi dell'app chiamano, con i modelli di src/. Il catalogo di catalogo.json sta
// al posto del sito di aste che l'API reale legge; Idealista (pubblicazione e contatti) è simulato.
using APIModels.Account;
using APIModels.Aste;
using APIModels.Aste.Allegati;
using APIModels.Aste.Ricerca;
using APIModels.Aste.Ricerca.Response;
using APIModels.CYNOREN;
using APIModels.GAC;
using APIModels.Idealista;
using APIModels.User;
using AsteCrawler.Api;
using GridSystemInfrastructure.Response;
using IdealistaApi.Models.Get;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using System.Text;
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;
var signingKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(config["Jwt:Key"]));

builder.Services.AddSingleton(new ApiStore(
    Path.Combine(builder.Environment.ContentRootPath, "catalogo.json"),
    new UserModelResource { Id = Guid.NewGuid(), Email = config["Admin:Email"], UserName = config["Admin:Email"], Password = config["Admin:Password"] }));
builder.Services.AddCors(options => options.AddDefaultPolicy(policy => policy
    .WithOrigins(config.GetSection("Cors:Origins").Get<string[]>())
    .AllowAnyHeader()
    .AllowAnyMethod()
    .WithExposedHeaders("Content-Disposition")));
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(options =>
{
    options.MapInboundClaims = false;
    options.TokenValidationParameters = new TokenValidationParameters
    {
        ValidateIssuer = false,
        ValidateAudience = false,
        IssuerSigningKey = signingKey,
        ClockSkew = TimeSpan.Zero
    };
    options.Events = new JwtBearerEvents
    {
        OnChallenge = async context =>
        {
            context.HandleResponse();
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            await context.Response.WriteAsync("Accesso non autorizzato: token mancante, non valido o scaduto.");
        }
    };
});
builder.Services.AddAuthorization();

var app = builder.Build();
app.UseCors();
app.UseAuthentication();
app.UseAuthorization();

var store = app.Services.GetRequiredService<ApiStore>();
var api = app.MapGroup("api").RequireAuthorization();

// Accesso
api.MapPost("Authenticate/login", (LoginModel login) =>
{
    var user = store.Users.FirstOrDefault(u => string.Equals(u.Email, login.Email, StringComparison.OrdinalIgnoreCase) && u.Password == login.Password);
    if (user == null)
    {
        return Results.Text("Credenziali non valide", statusCode: StatusCodes.Status401Unauthorized);
    }

    var current = new AuthStateModelToken { Id = user.Id, Email = user.Email, UserName = user.UserName };
    current.Token = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
    {
        Claims = new Dictionary<string, object> { ["sub"] = user.Id.ToString(), ["currentUser"] = JsonSerializer.Serialize(current) },
        Expires = DateTime.UtcNow.AddMinutes(config.GetValue<int>("Jwt:Minutes")),
        SigningCredentials = new SigningCredentials(signingKey, SecurityAlgorithms.HmacSha256)
    });
    return Results.Ok(new ResponseResult<AuthStateModelToken> { Data = current });
}).AllowAnonymous();

// Ricerca sul catalogo e aste complete
api.MapPost("Aste/Ricerca", (RicercaAsteGiudiziarie ricerca) =>
{
    var searchId = Guid.NewGuid();
    var risultati = store.Catalogo
        .Where(a => string.IsNullOrWhiteSpace(ricerca.Comune) || string.Equals(a.Riepilogo.Comune, ricerca.Comune.Trim(), StringComparison.OrdinalIgnoreCase))
        .Where(a => (a.Riepilogo.PrezzoBase ?? 0) >= ricerca.PrezzoDa)
        .Select(a => store.Riepilogo(a, searchId))
        .ToList();
    store.Conta(m => { m.NumeroRicerche++; m.RisultatiRicerche += risultati.Count; });

    if (ricerca.SalvaRicerca)
    {
        ricerca.Results = risultati;
        store.SalvaRicerca(ricerca);
    }
    return new QueryResultResponse<AstaResponseData> { Items = risultati, TotalItems = risultati.Count };
});

api.MapPost("Aste/AsteSelezionate", (List<GetAsteRequest> richieste) =>
{
    var aste = richieste
        .Select(r => store.Catalogo.FirstOrDefault(a => a.Riepilogo.IdAsta == r.IdAsta))
        .Where(a => a != null)
        .Select(store.AstaCompleta)
        .ToList();
    return new QueryResultResponse<Asta> { Items = aste, TotalItems = aste.Count };
});

// Aste salvate
api.MapGet("Aste", () =>
{
    var aste = store.AsteSalvate.Values.Select(ApiStore.AggiornaScadenza).ToList();
    return new QueryResultResponse<Asta> { Items = aste, TotalItems = aste.Count };
});

api.MapPost("Aste", async (HttpRequest request) =>
{
    var asta = await store.LeggiAsta(request);
    asta.Id = Guid.NewGuid();
    if (asta.IdAsta == 0)
    {
        asta.IdAsta = store.Catalogo.Select(a => a.Riepilogo.IdAsta).Concat(store.AsteSalvate.Values.Select(a => a.IdAsta)).Max() + 1;
    }
    store.AsteSalvate[asta.Id] = ApiStore.AggiornaScadenza(asta);
    store.Conta(m => m.AsteCreate++);
    return Results.Ok(new ResponseResult<Asta> { Data = asta });
}).DisableAntiforgery();

api.MapPut("Aste/{id:guid}", async (Guid id, HttpRequest request) =>
{
    if (!store.AsteSalvate.ContainsKey(id))
    {
        return Results.NotFound("Asta non trovata");
    }
    var asta = await store.LeggiAsta(request);
    asta.Id = id;
    store.AsteSalvate[id] = ApiStore.AggiornaScadenza(asta);
    store.Conta(m => m.AsteAggiornate++);
    return Results.Ok(new ResponseResult<Asta> { Data = asta });
}).DisableAntiforgery();

api.MapDelete("Aste/{id:guid}", (Guid id) =>
    store.AsteSalvate.Remove(id) ? Results.Ok(new ResponseResult()) : Results.NotFound("Asta non trovata"));

api.MapPost("Aste/Pubblica", (Asta asta) =>
{
    if (asta.Id == Guid.Empty)
    {
        asta.Id = Guid.NewGuid();
    }
    asta.Pubblicato = true;
    store.AsteSalvate[asta.Id] = ApiStore.AggiornaScadenza(asta);
    store.Pubblicazioni.Add((asta.Id, DateTime.Now));
    store.Conta(m => m.AstePubblicate++);
    return new ResponseResult<Asta> { Data = asta };
});

app.MapGet("files/{id:guid}", (Guid id) =>
    store.Files.TryGetValue(id, out var file) ? Results.File(file.Content, file.ContentType) : Results.NotFound());

// Ricerche salvate
api.MapGet("RicercheSalvate", ([AsParameters] RicercaAsteQuery query) =>
{
    var ricerche = store.Ricerche
        .Where(r => string.IsNullOrWhiteSpace(query.Comune) || r.Comune.Contains(query.Comune.Trim(), StringComparison.OrdinalIgnoreCase))
        .Where(r => r.PrezzoDa >= query.PrezzoDa)
        .ToList();
    var pageSize = query.PageSize > 0 ? query.PageSize : 10;
    return new QueryResultResponse<RicercaAsteGiudiziarie>
    {
        Items = ricerche.Skip((Math.Max(query.Page, 1) - 1) * pageSize).Take(pageSize).ToList(),
        TotalItems = ricerche.Count
    };
});

api.MapPost("RicercheSalvate", (RicercaAsteGiudiziarie ricerca) =>
{
    store.SalvaRicerca(ricerca);
    return new ResponseResult();
});

// Metriche, impostazioni e connessione Idealista
api.MapGet("GAC/Metrics", () => store.Metriche());
api.MapGet("GAC/Setting", () => store.Setting);
api.MapPost("GAC/Setting", (SettingVm setting) => store.Setting = setting);
api.MapGet("idealista/connection", () => store.Connessione);
api.MapPost("idealista/connection", (IdealistaConnectionVm connection) => store.Connessione = connection);
api.MapGet("idealista/contacts", () => new ContactResponse { contacts = store.Contatti.ToArray() });

// Utenti
api.MapGet("user", (HttpRequest request) =>
{
    var utenti = store.FiltraUtenti(request.Query);
    var page = Math.Max(int.TryParse(request.Query["Page"], out var p) ? p : 1, 1);
    var pageSize = int.TryParse(request.Query["PageSize"], out var s) && s > 0 ? s : 10;
    return new QueryResultResponse<UserModelResource>
    {
        Items = utenti.Skip((page - 1) * pageSize).Take(pageSize).Select(ApiStore.SenzaPassword).ToList(),
        TotalItems = utenti.Count
    };
});

api.MapPost("user/create", (UserModelResource user) =>
{
    if (string.IsNullOrWhiteSpace(user.Email) || string.IsNullOrEmpty(user.Password))
    {
        return Results.BadRequest("Email e password sono obbligatorie");
    }
    if (store.Users.Any(u => string.Equals(u.Email, user.Email, StringComparison.OrdinalIgnoreCase)))
    {
        return Results.Conflict("Email già registrata");
    }
    user.Id = Guid.NewGuid();
    user.UserName ??= user.Email;
    store.Users.Add(user);
    return Results.Ok(new { userId = user.Id });
});

api.MapPut("user/update", (UserModelBase user) =>
{
    var existing = store.Users.FirstOrDefault(u => u.Id == user.Id);
    if (existing == null)
    {
        return Results.NotFound("Utente non trovato");
    }
    existing.Email = user.Email;
    existing.UserName = user.UserName ?? user.Email;
    return Results.Ok();
});

api.MapDelete("user/delete/{id:guid}", (Guid id) =>
    store.Users.RemoveAll(u => u.Id == id) > 0 ? Results.Ok() : Results.NotFound("Utente non trovato"));

api.MapGet("user/get/{id:guid}", (Guid id) =>
{
    var user = store.Users.FirstOrDefault(u => u.Id == id);
    return user == null ? Results.NotFound("Utente non trovato") : Results.Ok(ApiStore.SenzaPassword(user));
});

api.MapGet("user/export", (HttpRequest request) =>
{
    var csv = new StringBuilder("Id;Email;UserName\n");
    foreach (var user in store.FiltraUtenti(request.Query))
    {
        csv.Append($"{user.Id};{user.Email};{user.UserName}\n");
    }
    return Results.File(Encoding.UTF8.GetBytes(csv.ToString()), "text/csv", "utenti.csv");
});

// Abbonamenti
api.MapGet("abbonamenti", () => store.Abbonamenti);
api.MapGet("abbonamenti/{id:guid}", (Guid id) =>
    store.Abbonamenti.FirstOrDefault(a => a.Id == id) is { } abbonamento ? Results.Ok(abbonamento) : Results.NotFound("Abbonamento non trovato"));
api.MapPost("abbonamenti", (AbbonamentoVm abbonamento) =>
{
    abbonamento.Id = abbonamento.Id == Guid.Empty ? Guid.NewGuid() : abbonamento.Id;
    store.Abbonamenti.Add(abbonamento);
    return Results.Ok(abbonamento);
});
api.MapPut("abbonamenti/{id:guid}", (Guid id, AbbonamentoVm abbonamento) =>
{
    var index = store.Abbonamenti.FindIndex(a => a.Id == id);
    if (index < 0)
    {
        return Results.NotFound("Abbonamento non trovato");
    }
    abbonamento.Id = id;
    store.Abbonamenti[index] = abbonamento;
    return Results.Ok(abbonamento);
});
api.MapDelete("abbonamenti/{id:guid}", (Guid id) =>
    store.Abbonamenti.RemoveAll(a => a.Id == id) > 0 ? Results.Ok() : Results.NotFound("Abbonamento non trovato"));

app.Run();
