// Exemplo: dotnet run --project 003_SharpBal/example -- PORTA   (ex.: /dev/ttyUSB0, COM1)
using System;
using SharpBal;

// Configures a scale on the port given as the first argument, reads one weight, then prints it
// with the raw reply before deactivating.
var balanca = new Balanca
{
    Modelo = ModeloEnum.balFilizola,
    Port = args.Length > 0 ? args[0] : "/dev/ttyUSB0",
    Baudrate = 9600,
    Timeout = 2000
};

balanca.Ativar();
var peso = balanca.LerPeso();
Console.WriteLine($"Peso: {peso}");
// If UltimaResposta is null, ?. skips both replacements and prints nothing.
Console.WriteLine($"Resposta: {balanca.UltimaResposta?.Replace("\u0002", "<STX>").Replace("\u0003", "<ETX>")}");
balanca.Desativar();
