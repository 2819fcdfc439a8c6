// The stand-in for the LanneVia REST backend: the normal start,
// `dotnet run --project stubs/Backend -- --urls http://127.0.0.1:5080`.
LanneVia.Backend.BackendServer.Build(args).Run();
