// Stand-in for the message broker (with its TEF component and pinpad) that JsonTcpClient and
// TefTcpClient talk to. Usage: dotnet run --project stubs/Broker [-- PORT]; the console is the pinpad.
using Cybevia.Stubs;

var broker = new Broker(Console.In, Console.Out);
broker.Iniciar(args.Length > 0 ? int.Parse(args[0]) : 9820);
Console.WriteLine($"Broker (stand-in) ouvindo em 127.0.0.1:{broker.Porta}");
await Task.Delay(Timeout.Infinite);
