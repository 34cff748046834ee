// Runs the backend stand-in: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 [--demo]
var demo = args.Contains("--demo");
var store = new Stubs.Server.Store();
var app = Stubs.Server.ServerApp.Build(args.Where(a => a != "--demo").ToArray(), store);
app.Start();
if (demo) Stubs.Server.DemoData.Seed(store, app.Urls.First());
app.WaitForShutdown();
