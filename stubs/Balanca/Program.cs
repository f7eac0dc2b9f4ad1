// Stand-in for a serial scale. Usage: dotnet run --project stubs/Balanca -- PATH [READING]
// Each line typed replaces the reading; an empty line makes the scale stop answering.
using Cybevia.Stubs;

using var balanca = new SimuladorBalanca(args[0], args.Length > 1 ? args[1] : "");
Console.WriteLine($"Balança (stand-in) em {args[0]}, leitura \"{balanca.Leitura}\". Digite uma nova leitura:");
string? linha;
while ((linha = Console.ReadLine()) != null)
{
    balanca.Leitura = linha;
    Console.WriteLine($"Leitura \"{balanca.Leitura}\"");
}
await Task.Delay(Timeout.Infinite);
