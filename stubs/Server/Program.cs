// Stands in for the TelviNix sales backend: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 [--data FILE] [--outbox DIR]
TelviNix.Server.ServerApp.Build(args).Run();
