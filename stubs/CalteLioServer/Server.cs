// Stand-in for the CalteLio web server, which can't be had: a small ASP.NET Core replacement on 127.0.0.1 that
// serves only the endpoints the app calls (accounts, results upload, firmware versions), keeps in memory what it
// is sent and answers from what it holds. Firmware files are read from the folder named by CALTELIO_FIRMWARE
// (file name "<product>_<version>.bin"). Run: dotnet run --project stubs/CalteLioServer [--urls http://127.0.0.1:PORT]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace CalteLioServer
{
    public class Server
    {
        public ConcurrentDictionary<string, string> Users { get; } = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public ConcurrentDictionary<string, string> Tokens { get; } = new ConcurrentDictionary<string, string>();
        public ConcurrentDictionary<string, string> ClaimedDevices { get; } = new ConcurrentDictionary<string, string>();
        public ConcurrentQueue<string> PasswordResets { get; } = new ConcurrentQueue<string>();
        public ConcurrentDictionary<string, JsonElement> Totals { get; } = new ConcurrentDictionary<string, JsonElement>();
        public ConcurrentQueue<JsonElement> Shots { get; } = new ConcurrentQueue<JsonElement>();
        public ConcurrentQueue<KeyValuePair<string, byte[]>> Photos { get; } = new ConcurrentQueue<KeyValuePair<string, byte[]>>();
        public string Address { get; private set; }
        private WebApplication _App;

        public static void Main(string[] args)
        {
            var server = new Server();
            server.Build(args).Run();
        }

        public static Server Start()
        {
            var server = new Server();
            server._App = server.Build(new[] { "--urls", "http://127.0.0.1:0" });
            server._App.StartAsync().GetAwaiter().GetResult();
            server.Address = server._App.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First() + "/";
            return server;
        }

        public void Stop()
        {
            _App?.StopAsync().GetAwaiter().GetResult();
        }

        private WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.ClearProviders();
            if (!args.Contains("--urls"))
            {
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            }
            var app = builder.Build();

            app.MapPost("/api/Account/Register", async (HttpRequest request) =>
            {
                var body = await JsonDocument.ParseAsync(request.Body);
                var email = Text(body.RootElement, "Email");
                var password = Text(body.RootElement, "Password");
                if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password) || password != Text(body.RootElement, "ConfirmPassword"))
                {
                    return Results.BadRequest();
                }
                return Users.TryAdd(email, password) ? Results.Ok() : Results.BadRequest();
            });
            app.MapPost("/Token", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                if (form["grant_type"] != "password" || !Users.TryGetValue(form["username"].ToString(), out var password) || password != form["password"])
                {
                    return Results.BadRequest(new Dictionary<string, string> { { "error", "invalid_grant" } });
                }
                var token = Guid.NewGuid().ToString("N");
                Tokens[token] = form["username"].ToString();
                return Results.Ok(new Dictionary<string, string> { { "access_token", token }, { "token_type", "bearer" }, { "userName", form["username"].ToString() } });
            });
            app.MapPost("/api/Account/ClaimDevice", async (HttpRequest request) =>
            {
                var user = User(request);
                if (user == null)
                {
                    return Results.Unauthorized();
                }
                var body = await JsonDocument.ParseAsync(request.Body);
                ClaimedDevices[Text(body.RootElement, "DeviceIdentifier")] = user;
                return Results.Ok();
            });
            app.MapPost("/api/Account/ForgotPassword", async (HttpRequest request) =>
            {
                var body = await JsonDocument.ParseAsync(request.Body);
                PasswordResets.Enqueue(Text(body.RootElement, "Email"));
                return Results.Ok();
            });
            app.MapGet("/api/Updates/CurrentVersion", (HttpRequest request, string productName) =>
            {
                var latest = Firmware(productName).OrderByDescending(f => f.Value).FirstOrDefault();
                if (latest.Key == null)
                {
                    return Results.NotFound();
                }
                var url = request.Scheme + "://" + request.Host + "/api/Updates/Firmware/" + Uri.EscapeDataString(Path.GetFileName(latest.Key));
                return Results.Json(new Dictionary<string, string> { { "CurrentVersion", latest.Value.ToString() }, { "InstallerUrl", url } });
            });
            app.MapGet("/api/Updates/Firmware/{name}", (string name) =>
            {
                var file = Firmware(null).Select(f => f.Key).FirstOrDefault(f => Path.GetFileName(f) == name);
                return file == null ? Results.NotFound() : Results.File(File.ReadAllBytes(file), "application/octet-stream");
            });
            app.MapPost("/CalteLio/SaveTotals", async (HttpRequest request) =>
            {
                var body = await JsonDocument.ParseAsync(request.Body);
                var id = Guid.NewGuid().ToString();
                Totals[id] = body.RootElement.Clone();
                return Results.Text(id);
            });
            app.MapPost("/CalteLio/SaveShots", async (HttpRequest request) =>
            {
                var body = await JsonDocument.ParseAsync(request.Body);
                var items = body.RootElement.EnumerateArray().Select(e => e.Clone()).ToList();
                items.ForEach(Shots.Enqueue);
                return Results.Text(items.Count.ToString());
            });
            app.MapPost("/CalteLio/UploadPhoto", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                foreach (var file in form.Files)
                {
                    using (var stream = new MemoryStream())
                    {
                        await file.CopyToAsync(stream);
                        Photos.Enqueue(new KeyValuePair<string, byte[]>(form["stringId"], stream.ToArray()));
                    }
                }
                return Results.Text(form.Files.Count.ToString());
            });
            app.MapGet("/CalteLio/Results/{id}", (string id) =>
            {
                return Totals.TryGetValue(id, out var total) ? Results.Text(total.GetRawText(), "application/json") : Results.NotFound();
            });
            return app;
        }

        private string User(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ") && Tokens.TryGetValue(header.Substring(7), out var user) ? user : null;
        }

        private static string Text(JsonElement element, string name)
        {
            return element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
                ? value.GetString() : null;
        }

        private static IEnumerable<KeyValuePair<string, Version>> Firmware(string product)
        {
            var folder = Environment.GetEnvironmentVariable("CALTELIO_FIRMWARE");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                yield break;
            }
            foreach (var file in Directory.GetFiles(folder, "*.bin"))
            {
                var name = Path.GetFileNameWithoutExtension(file);
                var cut = name.LastIndexOf('_');
                if (cut > 0 && (product == null || name.Substring(0, cut) == product) && Version.TryParse(name.Substring(cut + 1), out var version))
                {
                    yield return new KeyValuePair<string, Version>(file, version);
                }
            }
        }
    }
}
