// Stand-in for the assessment server that the engine syncs with: an in-memory store behind the paths
// the engine and the demo call. Start it with: dotnet run --project stubs/AssessmentServer -- --urls http://127.0.0.1:3000
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

var app = WebApplication.CreateBuilder(args).Build();
var store = new object();
var tables = new Dictionary<string, Dictionary<string, JsonObject>>();
var gameStates = new Dictionary<string, (string state, string timestamp)>();
var decisions = new Dictionary<int, List<JsonObject>>();

async System.Threading.Tasks.Task<JsonNode> Body(HttpRequest request)
{
    using var reader = new StreamReader(request.Body);
    return JsonNode.Parse(await reader.ReadToEndAsync());
}

// Stores each table's rows (events by their local id) and confirms the ids of the events it stored.
app.MapPost("/sync/", async (HttpRequest request) =>
{
    JsonObject body;
    try { body = (await Body(request)).AsObject(); }
    catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is NullReferenceException)
    {
        return Results.BadRequest(new { success = false });
    }
    var stored = new List<int>();
    lock (store)
    {
        foreach (var table in body)
        {
            if (!tables.TryGetValue(table.Key, out var rows)) tables[table.Key] = rows = new Dictionary<string, JsonObject>();
            foreach (JsonNode row in table.Value?.AsArray() ?? new JsonArray())
            {
                var copy = row.DeepClone().AsObject();
                string key = table.Key == "events" ? copy["id"]?.ToString() : copy.ToJsonString();
                rows[key] = copy;
                if (table.Key == "events" && int.TryParse(key, out int id)) stored.Add(id);
            }
        }
    }
    return Results.Json(new { success = true, synced_event_ids = stored });
});

// Keeps the newest game state of each player.
app.MapPost("/api/gameState/", async (HttpRequest request) =>
{
    JsonArray states;
    try { states = (await Body(request))["gameStates"].AsArray(); }
    catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is NullReferenceException)
    {
        return Results.BadRequest(new { success = false });
    }
    lock (store)
        foreach (JsonNode state in states)
            gameStates[(string)state["playerId"]] = ((string)state["gameState"], DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
    return Results.Json(new { success = true });
});

app.MapGet("/api/gameState/{playerId}", (string playerId) =>
{
    lock (store)
        return gameStates.TryGetValue(playerId, out var s)
            ? Results.Json(new { player = playerId, game_state = s.state, timestamp = s.timestamp })
            : Results.NotFound(new { success = false });
});

// Records the decision; each score is the number of decisions the player has made, so each new one
// changes it by one.
app.MapPost("/submitPlayerDecision", async (HttpRequest request) =>
{
    JsonObject decision;
    try { decision = (await Body(request)).AsObject(); }
    catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is NullReferenceException)
    {
        return Results.BadRequest(new { success = false });
    }
    int count;
    lock (store)
    {
        int player = (int?)decision["playerId"] ?? 0;
        if (!decisions.TryGetValue(player, out var list)) decisions[player] = list = new List<JsonObject>();
        list.Add(decision);
        count = list.Count;
    }
    return Results.Json(new
    {
        communicationScore = count, communicationChange = 1,
        cultureAwarenessScore = count, cultureAwarenessChange = 1,
        genderAwarenessScore = count, genderAwarenessChange = 1,
    });
});

app.Run();
