/*
 * Tests scale drivers against a SimuladorBalanca that serves a pseudo-terminal linked inside a
 * temporary folder, one per test instance. Each read first sets the simulator's reading, then runs
 * the blocking LerPeso on a pool thread. The tests check weights, the codes -1, -2 and -10, and
 * the -9 expected when the scale stays silent.
 */
using Cybevia.Stubs;
using SharpBal;
using SharpBal.Devices.Filizola;
using SharpBal.Devices.Toledo;
using Xunit;

namespace Cybevia.Testes;

public class BalancaTestes : IDisposable
{
    private readonly string _pasta = Directory.CreateTempSubdirectory().FullName;
    private readonly string _porta;
    private readonly SimuladorBalanca _simulador;

    public BalancaTestes()
    {
        // LerPeso and its DataReceived handler each hold a pool thread while waiting on another
        // task: with the default minimum (one per core) the third waits for thread injection.
        ThreadPool.SetMinThreads(16, 16);
        _porta = Path.Combine(_pasta, "balanca");
        _simulador = new SimuladorBalanca(_porta);
    }

    public void Dispose()
    {
        _simulador.Dispose();
        Directory.Delete(_pasta, true);
    }

    private decimal Ler(Func<decimal> lerPeso, string leitura)
    {
        // The reading is set before the read starts, so the ENQ that follows is answered with this
        // value.
        _simulador.Leitura = leitura;
        return Task.Run(lerPeso).Limitar().Result;
    }

    private T Configurar<T>(T device) where T : BalancaDevice
    {
        device.Porta = _porta;
        device.Baudrate = 9600;
        device.Timeout = 1000;
        device.Ativar();
        return device;
    }

    [Fact]
    public void BalancaFilizolaLePesoECodigos()
    {
        var balanca = new Balanca { Modelo = ModeloEnum.balFilizola, Port = _porta, Baudrate = 9600, Timeout = 1000 };
        balanca.Ativar();

        // The five digits carry three implied decimals: 01500 is 1500/1000 = 1.5, and 02750 below
        // is 2.75.
        Assert.Equal(1.5m, Ler(balanca.LerPeso, "01500"));
        Assert.Equal("\u000201500\u0003", balanca.UltimaResposta);
        Assert.Equal(1.5m, balanca.UltimoPesoLido);
        Assert.Equal(-1m, Ler(balanca.LerPeso, "IIIII"));
        Assert.Equal(-2m, Ler(balanca.LerPeso, "NNNNN"));
        Assert.Equal(-10m, Ler(balanca.LerPeso, "SSSSS"));
        // The old Filizola parser accepts a frame that ends in CR instead of ETX and gives the
        // same 1.5.
        Assert.Equal(1.5m, new FilizolaDeviceOld(balanca).InterpretarRespostaPeso("\u000201500\r"));

        balanca.Desativar();
    }

    [Fact]
    public void BalancaDeviceLePesoOuDaTimeout()
    {
        var device = Configurar(new BalancaDevice());
        var pesos = new List<decimal>();
        device.ReceberPeso += (s, peso) => pesos.Add(peso);

        Assert.Equal(1.5m, Ler(device.LerPeso, "01500"));
        // ReceberPeso is expected to fire once, carrying the weight of the successful read.
        Assert.Equal([1.5m], pesos);
        // An empty reading makes the simulator send nothing, and the driver is expected to report
        // -9.
        Assert.Equal(-9m, Ler(device.LerPeso, ""));

        device.GetSerialPort().Close();

        // With no Timeout set, a scale that does not answer still ends as a timeout.
        var semTimeout = new BalancaDevice { Porta = _porta };
        semTimeout.Ativar();
        Assert.Equal(-9m, Ler(semTimeout.LerPeso, ""));
        semTimeout.GetSerialPort().Close();
    }

    [Fact]
    public void ToledoDeviceLePeso()
    {
        var device = Configurar(new ToledoDevice());

        Assert.Equal(2.75m, Ler(device.LerPeso, "02750"));

        device.GetSerialPort().Close();
    }
}
