// Stand-in for the company's server: a small working replacement of the paths the app calls, on loopback.
// Alone: `dotnet run --project stubs/Api [--urls http://127.0.0.1:5099] [--datos datos.json]`.
// In-process (tests): `var api = MelnoBex.Api.ApiServer.Start("http://127.0.0.1:0");` then `api.Url`, `api.Dispose()`.
using System;
using MelnoBex.Api;
using Microsoft.Extensions.Hosting;

string Arg(string nombre)
{
    var i = Array.IndexOf(args, nombre);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
}

var url = Arg("--urls") ?? Environment.GetEnvironmentVariable("ASPNETCORE_URLS") ?? "http://127.0.0.1:5099";
var servidor = ApiServer.Start(url.Split(';')[0], Arg("--datos"));
Console.WriteLine("MelnoBex.Api escuchando en " + servidor.Url);
servidor.App.WaitForShutdown();
