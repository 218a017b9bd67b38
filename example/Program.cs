// Does the legacy COM client's part: dotnet run --project example -- HOST PORT USER PASSWORD [ITEM ...]
using System;
using System.Linq;
using KNmTraslBD;

using var server = new KNmTrasl();
server.Set_Appserver(args[0], args[1]);
int login = server.ProgramLogin(new object[] { args[2], args[3] }, out object dataOut, out string error);
// A result of 1 is a refused login; error then carries the reason, so the run stops before any
// other call.
if (login == 1)
{
    Console.WriteLine($"ProgramLogin: {login} {error}");
    return;
}
Console.WriteLine($"ProgramLogin: {login} {Format(dataOut)}");
Console.WriteLine($"BuscarFechaServidor: {server.BuscarFechaServidor()}");
// Every argument after the password goes to Generic as one item, so with no items an empty array
// is sent.
int generic = server.Generic(args.Skip(4).ToArray<object>(), out object genericOut);
Console.WriteLine($"Generic: {generic} {Format(genericOut)}");

static string Format(object value) =>
    value is object[] items ? "[" + string.Join(", ", items.Select(Format)) + "]" : value?.ToString() ?? "null";
