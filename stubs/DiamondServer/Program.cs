// Stand-in for the policy administration server: `dotnet run --project stubs/DiamondServer`
// serves it at the Urls of appsettings.json, or at the address given with --urls.
var app = await DiamondServer.StandInServer.StartAsync(args, null);
Console.WriteLine($"Stand-in policy administration server listening on {string.Join(", ", app.Urls)}");
await app.WaitForShutdownAsync();
