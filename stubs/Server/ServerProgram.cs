// Stand-in for the app's account server (stubs/Server): the host, its routes and its command line.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Server
{
    /// <summary>
    /// Serves POST /command/{name}, PUT, GET and DELETE /blob/{id}, GET /sso/{domain}/login, GET /auth0/client, POST /auth0/login, GET /push/{token}, POST /admin/{name}
    /// and the other version's routes under /taltazo/ (TaltazoCommands) over plain HTTP.
    /// Options: --urls URLS, --data DIR (holds server.db and blobs/), --min-version V, --play-key KEY (the store's public key),
    /// --storage BYTES (the trial's blob storage).
    /// </summary>
    public static class ServerProgram
    {
        private static readonly JsonSerializerOptions AnswerJson = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            string urls = null, data = null, min = null, playKey = null;
            var storage = 1L << 30;
            for (var i = 0; i < args.Length; i += 2)
            {
                var value = i + 1 < args.Length ? args[i + 1] : throw new ArgumentException($"{args[i]} needs a value.");
                switch (args[i])
                {
                    case "--urls":
                        urls = value;
                        break;
                    case "--data":
                        data = value;
                        break;
                    case "--min-version":
                        min = value;
                        break;
                    case "--play-key":
                        playKey = value;
                        break;
                    case "--storage":
                        storage = long.Parse(value);
                        break;
                    default:
                        throw new ArgumentException($"Unknown option {args[i]}; use --urls URLS --data DIR [--min-version V] [--play-key KEY] [--storage BYTES].");
                }
            }

            if (data == null)
            {
                throw new ArgumentException("--data DIR is required.");
            }

            var minVersion = min == null ? null : AccountCommands.ParseVersion(min) ?? throw new ArgumentException($"--min-version {min} is not a version.");
            var builder = WebApplication.CreateSlimBuilder();
            if (urls != null)
            {
                builder.WebHost.UseUrls(urls);
            }

            // Keeps the console to the start-up lines and the Outbox's.
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

            builder.Services.AddSingleton(new Store(Path.GetFullPath(data)) { PlanStorage = storage });
            builder.Services.AddSingleton<Outbox>();
            builder.Services.AddSingleton(new Play(playKey));
            builder.Services.AddSingleton<Sso>();
            builder.Services.AddSingleton<BlobCommands>();
            builder.Services.AddSingleton<TaltazoCommands>();
            builder.Services.AddSingleton(s => new AccountCommands(s.GetRequiredService<Store>(), s.GetRequiredService<Sso>(), s.GetRequiredService<Outbox>(), minVersion));

            var app = builder.Build();
            app.MapPost("/command/{name}", (string name, HttpRequest request, AccountCommands commands) => Answer(name, false, request, commands));
            app.MapPost("/admin/{name}", (string name, HttpRequest request, AccountCommands commands) => Answer(name, true, request, commands));
            app.MapPut("/blob/{id}", (string id, HttpRequest request, BlobCommands blobs) => blobs.Put(id, request));
            app.MapGet("/blob/{id}", (string id, HttpRequest request, BlobCommands blobs) => blobs.Get(id, request));
            app.MapDelete("/blob/{id}", (string id, HttpRequest request, BlobCommands blobs) => blobs.Delete(id, request));
            app.MapGet("/sso/{domain}/login", (string domain, Sso sso) => sso.LoginPage(domain));
            app.MapGet("/auth0/client", (Sso sso) => sso.ClientInfo());
            app.MapPost("/auth0/login", async (HttpRequest request, Sso sso) => sso.DirectoryLogin(await JsonNode.ParseAsync(request.Body) as JsonObject));
            app.MapGet("/gif/{file}", (string file) => AccountCommands.Gif(file));
            app.MapGet("/push/{token}", (string token, AccountCommands commands) => Results.Text(commands.FetchPushes(token).ToJsonString(), "application/json"));
            TaltazoCommands.Map(app);
            return app;
        }

        /// <summary>
        /// The address the server listens on once started, e.g. "http://127.0.0.1:41234" for --urls http://127.0.0.1:0.
        /// </summary>
        public static string Address(WebApplication app)
        {
            return app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        }

        private static async Task<IResult> Answer(string name, bool isAdmin, HttpRequest request, AccountCommands commands)
        {
            JsonObject body;
            try
            {
                body = await JsonNode.ParseAsync(request.Body) as JsonObject;
            }
            catch (JsonException)
            {
                body = null;
            }

            int status = 200;
            JsonObject answer;
            try
            {
                answer = commands.Run(name, isAdmin, body, request);
            }
            catch (ApiException e)
            {
                status = e.Status;
                answer = new JsonObject { ["error"] = e.Code, ["message"] = e.Message };
            }

            return Results.Text(answer.ToJsonString(AnswerJson), "application/json", Encoding.UTF8, status);
        }
    }
}
