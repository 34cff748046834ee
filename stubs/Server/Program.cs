// Runs the backend stand-in: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
Stubs.Server.ServerApp.Build(args).Run();
