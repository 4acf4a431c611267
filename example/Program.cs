// Registers the back end as a host does and calls one IDiamondService member:
//   dotnet run --project example -- <Member> ['<JSON of its ServiceRequest>']
// The host's part is the logger, the cache provider and the catalog; AddDiamond does the rest.
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Quoting.Framework.Services;
using CysaRio.Ralrolor;
using CysaRio.Ralrolor.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Reflection;

if (args.Length == 0) {
	Console.WriteLine("usage: <IDiamondService member> ['<JSON of its ServiceRequest>']");
	return 1;
}

var configuration = new ConfigurationBuilder()
	.SetBasePath(AppContext.BaseDirectory)
	.AddJsonFile("appsettings.json")
	.Build();

var services = new ServiceCollection();
services.AddLogging(logging => logging.AddConsole());
services.AddSingleton<ICacheProvider, MemoryCacheProvider>();
services.AddSingleton(new CatalogService(configuration["CatalogPath"]));
services.AddDiamond(configuration.GetSection("Diamond"));

using var provider = services.BuildServiceProvider();
using var scope = provider.CreateScope();
var diamond = scope.ServiceProvider.GetRequiredService<IDiamondService>();

var member = typeof(IDiamondService).GetMethod(args[0]);
if (member is null) {
	Console.WriteLine($"IDiamondService has no member {args[0]}");
	return 1;
}

try {
	var arguments = member.GetParameters()
		.Select(parameter => JsonConvert.DeserializeObject(args.Length > 1 ? args[1] : "{}", parameter.ParameterType))
		.ToArray();
	Console.WriteLine(JsonConvert.SerializeObject(member.Invoke(diamond, arguments), Formatting.Indented));
	return 0;
}
catch (TargetInvocationException ex) {
	// Argument checks that run before a member's try block throw instead of returning an error.
	Console.WriteLine($"{ex.InnerException!.GetType().Name}: {ex.InnerException.Message}");
	return 1;
}
