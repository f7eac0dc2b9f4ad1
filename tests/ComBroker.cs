using Cybevia.Stubs;

namespace Cybevia.Testes;

// Each test gets its own broker stand-in on a free port, with a pinpad read from a string.
public abstract class ComBroker : IDisposable
{
    protected readonly StringWriter _pinPad = new();
    protected Broker _broker = null!;

    protected ComBroker() => IniciarBroker("");

    public void Dispose() => _broker.Dispose();

    protected void IniciarBroker(string entradaPinPad)
    {
        _broker?.Dispose();
        _broker = new Broker(new StringReader(entradaPinPad), _pinPad);
        _broker.Iniciar(0);
    }
}
