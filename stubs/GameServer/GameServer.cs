// The game server stand-in: the game's server is not rebuilt. This minimal-API program on
// 127.0.0.1 answers every endpoint ServerAPI calls, computed from the request and its own state.
// Start it in-process with GameServer.Start, or as a program (Program.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public sealed class GameServerOptions
{
	/// <summary>
	/// The port on 127.0.0.1; 0 picks a free one (read it back from RunningGameServer.Url).
	/// </summary>
	public int Port;

	/// <summary>
	/// The folder of the data documents it serves, normally src/Resources/InfoDocs.
	/// </summary>
	public string InfoDocsFolder;

	/// <summary>
	/// A JSON file the state is kept in between runs; none keeps it in memory only.
	/// </summary>
	public string StateFile;

	/// <summary>
	/// The country of a player that registers without a country_code (the real server would
	/// locate the device).
	/// </summary>
	public string DefaultCountry = "US";

	/// <summary>
	/// When above 0, each war lasts this many minutes from its start; otherwise wars end weekly at
	/// warEndDayOfWeek / warEndHour (UTC) of ServerVarsInfo.
	/// </summary>
	public double WarMinutes;

	/// <summary>
	/// How long the war results take to calculate after a war ends (answers 404 on /war/result and
	/// 503 on /war/prestige meanwhile). The default has them ready at minute 9, where the client's
	/// countdown ends.
	/// </summary>
	public double CalcSeconds = 540;

	/// <summary>
	/// Seeds the tech card draws, for repeatable runs.
	/// </summary>
	public int? Seed;

	/// <summary>
	/// Prints one line per request to the console.
	/// </summary>
	public bool Log;
}

public static class GameServer
{
	// Plain JSON text: only what JSON requires is escaped.
	static readonly System.Text.Json.JsonSerializerOptions jsonOptions = new System.Text.Json.JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	public static RunningGameServer Start(GameServerOptions options)
	{
		GameRules rules = new GameRules(options);
		WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = new string[0] });
		builder.Logging.ClearProviders();
		// No console life time: Ctrl+C and SIGTERM stay with the program that started the stand-in.
		builder.Services.AddSingleton<IHostLifetime, QuietLifetime>();
		builder.WebHost.UseKestrel(k => k.Listen(IPAddress.Loopback, options.Port));
		WebApplication app = builder.Build();

		foreach (KeyValuePair<string, Func<Call, Dictionary<string, object>>> route in rules.Routes()) {
			Func<Call, Dictionary<string, object>> endpoint = route.Value;
			app.Map(route.Key, (RequestDelegate)(context => Answer(context, rules, options, endpoint)));
		}
		// The documents, as the client downloads them (InfoDocsUpdater stores the text it gets).
		app.MapGet("/info_docs/{file}", (RequestDelegate)(context => {
			string file = (string)context.Request.RouteValues["file"];
			string text = rules.Docs.Text(file.EndsWith(".json") ? file.Substring(0, file.Length - 5) : file);
			if (text == null) {
				context.Response.StatusCode = 404;
				return context.Response.WriteAsync("no such document");
			}
			context.Response.ContentType = "application/json; charset=utf-8";
			return context.Response.WriteAsync(text);
		}));
		app.MapFallback((RequestDelegate)(context => Answer(context, rules, options, call => {
			throw new ApiError(404, "no endpoint " + context.Request.Path);
		})));

		app.StartAsync().GetAwaiter().GetResult();
		string address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
		return new RunningGameServer(app, rules, "http://127.0.0.1:" + new Uri(address).Port);
	}

	static Dictionary<string, object> Error(int code, string message)
	{
		return new Dictionary<string, object> { ["_error"] = new Dictionary<string, object> { ["http_code"] = code, ["message"] = message } };
	}

	static async Task Answer(HttpContext context, GameRules rules, GameServerOptions options, Func<Call, Dictionary<string, object>> endpoint)
	{
		MemoryStream body = new MemoryStream();
		await context.Request.Body.CopyToAsync(body);
		Dictionary<string, object> answer;
		Call call = null;
		try {
			call = new Call(context, body.ToArray());
			answer = rules.Run(call, endpoint);
		}
		catch (ApiError e) {
			// ServerResponse reads "_error" only from a body it parsed, and it parses only bodies
			// of successful responses: the error goes out with status 200.
			answer = Error(e.Code, e.Message);
		}
		catch (Exception e) {
			Console.Error.WriteLine("[game server] " + context.Request.Path + " failed: " + e);
			answer = Error(500, e.Message);
		}
		string json = System.Text.Json.JsonSerializer.Serialize(answer, jsonOptions);
		if (options.Log) {
			Console.WriteLine("[game server] " + context.Request.Method + " " + context.Request.Path + " -> " + (answer.ContainsKey("_error") ? json : "ok"));
		}
		if (call != null && call.DelaySeconds > 0) {
			await Task.Delay(TimeSpan.FromSeconds(call.DelaySeconds));
		}
		context.Response.ContentType = "application/json; charset=utf-8";
		await context.Response.WriteAsync(json);
	}
}

/// <summary>
/// A started stand-in: its address and the means to stop it.
/// </summary>
public sealed class RunningGameServer : IDisposable
{
	readonly WebApplication app;
	readonly GameRules rules;
	bool stopped;

	internal RunningGameServer(WebApplication app, GameRules rules, string url)
	{
		this.app = app;
		this.rules = rules;
		Url = url;
	}

	/// <summary>
	/// The base address, e.g. http://127.0.0.1:5099, for ServerRequest.baseUrl.
	/// </summary>
	public string Url { get; private set; }

	/// <summary>
	/// Ends the current war now; its results follow after CalcSeconds.
	/// </summary>
	public void EndWarNow()
	{
		rules.EndWarNow();
	}

	public void Stop()
	{
		if (stopped) {
			return;
		}
		stopped = true;
		app.StopAsync().GetAwaiter().GetResult();
		app.DisposeAsync().AsTask().GetAwaiter().GetResult();
	}

	public void Dispose()
	{
		Stop();
	}
}

internal sealed class QuietLifetime : IHostLifetime
{
	public Task WaitForStartAsync(System.Threading.CancellationToken cancellationToken)
	{
		return Task.CompletedTask;
	}

	public Task StopAsync(System.Threading.CancellationToken cancellationToken)
	{
		return Task.CompletedTask;
	}
}

internal sealed class ApiError : Exception
{
	public ApiError(int code, string message) : base(message)
	{
		Code = code;
	}

	public int Code { get; private set; }
}
