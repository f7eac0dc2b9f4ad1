// Exemplo: dotnet run --project 001_CybeviaFrameworkTCP/example -- [TEXTO] [HOST] [PORTA]
using Cybevia.Framework.TCP;

var texto = args.Length > 0 ? args[0] : "Olá, PinPad";
// Host and port fall back to null when no argument gives them, so JsonTcpClient picks them. A
// third argument that is not a number makes int.Parse throw.
await using var cliente = new JsonTcpClient(args.Length > 1 ? args[1] : null, args.Length > 2 ? int.Parse(args[2]) : null);

cliente.MessageRejected += async msg => Console.WriteLine($"Rejeitada: {msg.ToJson()}");
cliente.UnhandledMessage += async msg => Console.WriteLine($"Não tratada: {msg.ToJson()}");

await cliente.ConnectAsync("exemplo-tcp");
await cliente.InitializeComponent("TEF", new { Modelo = 1 });

// The reply may be null, so it is printed with ToJson behind a null check.
var resposta = await cliente.SendAsync("TEF", "ExibirMensagemPinPad", new { msgPinPad = texto });
Console.WriteLine($"Resposta: {resposta?.ToJson()}");
