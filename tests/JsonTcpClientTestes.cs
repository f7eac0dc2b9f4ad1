/*
 * Exercises JsonTcpClient against the broker from ComBroker, and in one test against a bare
 * TcpListener. The tests cover registration, component initialization and pairing each reply with
 * its request by RequestId. They also check that concurrent writes arrive whole, that a pending
 * request fails when the connection drops, and that broker prompts are answered with SendResponse.
 * The MessageRejected and UnhandledMessage events are tested last.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Cybevia.Framework.TCP;
using Xunit;

namespace Cybevia.Testes;

public class JsonTcpClientTestes : ComBroker
{
    private async Task<JsonTcpClient> Conectar(string clientId = "teste")
    {
        var cliente = new JsonTcpClient(port: _broker.Porta);
        await cliente.ConnectAsync(clientId).Limitar();
        return cliente;
    }

    [Fact]
    public async Task ConectaRegistraEDesconecta()
    {
        var cliente = await Conectar("cliente-t1");

        Assert.True(cliente.IsConnected);
        // Registration shows only as a line the broker writes to the pinpad writer, so the test
        // polls that text until Limite.Tempo passes.
        Assert.True(SpinWait.SpinUntil(() => _pinPad.ToString().Contains("Cliente registrado: cliente-t1"), Limite.Tempo));

        await cliente.DisposeAsync();
        Assert.False(cliente.IsConnected);
    }

    [Fact]
    public async Task InicializaComponenteEErroViraApplicationException()
    {
        await using var cliente = await Conectar();

        // Modelo 1 passes the broker's model check. A component other than TEF comes back as an
        // Error message, which InitializeComponent is expected to throw as an ApplicationException
        // carrying the broker's text.
        await cliente.InitializeComponent("TEF", new { Modelo = 1 }).Limitar();

        var erro = await Assert.ThrowsAsync<ApplicationException>(() => cliente.InitializeComponent("Impressora").Limitar());
        Assert.Equal("Componente Impressora desconhecido.", erro.Message);
    }

    [Fact]
    public async Task EnviaERecebeRespostaComOMesmoRequestId()
    {
        await using var cliente = await Conectar();

        var semParametros = await cliente.SendAsync("TEF", "ExibirMensagemPinPad").Limitar();
        // Before initialization the broker answers with an Error message, and SendAsync is
        // expected to return that message rather than throw.
        Assert.Equal("Error", semParametros!.Function);
        Assert.Equal("TEF não inicializado.", semParametros.Payload.Deserialize<TcpError>()!.Message);

        // The broker keeps the TEF configuration per connection, so this initialization is what
        // lets the next request succeed.
        await cliente.InitializeComponent("TEF", new { Modelo = 2 }).Limitar();
        var pedido = new BrokerMessage { Component = "TEF", Function = "ExibirMensagemPinPad", Payload = JsonSerializer.SerializeToElement(new { msgPinPad = "Oi" }) };
        var resposta = await cliente.SendAsync(pedido).Limitar();

        Assert.Equal(pedido.RequestId, resposta!.RequestId);
        Assert.True(resposta.Payload.GetProperty("Value").GetBoolean());
        // With waitResponse false, SendAsync is expected to return null.
        Assert.Null(await cliente.SendAsync("TEF", "ExibirMensagemPinPad", new { msgPinPad = "Tchau" }, waitResponse: false).Limitar());
    }

    [Fact]
    public async Task EnviosSimultaneosChegamInteirosEConexaoEncerradaFalhaOPedido()
    {
        // A server that reads only when the test does, so a large frame keeps the writer busy.
        using var servidor = new TcpListener(IPAddress.Loopback, 0);
        servidor.Start();
        await using var cliente = new JsonTcpClient(port: ((IPEndPoint)servidor.LocalEndpoint).Port);
        await cliente.ConnectAsync("lento").Limitar();
        using var conexao = await servidor.AcceptTcpClientAsync().Limitar();
        var leitor = new StreamReader(conexao.GetStream());
        string Texto(string linha) => BrokerMessage.FromJson(linha).Payload.GetProperty("msgPinPad").GetString();

        // A 20-million-character payload keeps the writer busy while the second small send is
        // issued. The test then checks that both frames arrive whole and in the order they were
        // sent.
        var grande = new string('a', 20_000_000);
        var envios = Task.WhenAll(
            cliente.SendAsync("TEF", "ExibirMensagemPinPad", new { msgPinPad = grande }, waitResponse: false),
            cliente.SendAsync("TEF", "ExibirMensagemPinPad", new { msgPinPad = "b" }, waitResponse: false));
        // Skips the frame sent on connect, which comes before the two sends.
        await leitor.ReadLineAsync().Limitar();
        Assert.Equal(grande, Texto(await leitor.ReadLineAsync().Limitar()));
        Assert.Equal("b", Texto(await leitor.ReadLineAsync().Limitar()));
        await envios.Limitar();

        // This request waits for a reply that never comes. Closing the server side must fault it
        // with an IOException.
        var pedido = cliente.SendAsync("TEF", "ExibirMensagemPinPad");
        conexao.Close();
        await Assert.ThrowsAsync<IOException>(() => pedido.Limitar());
    }

    [Fact]
    public async Task AtendeRequisicaoDoBrokerComSendResponse()
    {
        await using var cliente = await Conectar();
        await cliente.InitializeComponent("TEF", new { Modelo = 1 }).Limitar();
        BrokerMessage? recebida = null;
        // The broker matches the answer by the RequestId in its payload. Its case-insensitive
        // options read cancel as Cancel.
        cliente.RegisterHandler("TEF", "QuandoEsperarOperacao", async msg =>
        {
            recebida = msg;
            await cliente.SendResponse(new { RequestId = msg.RequestId, cancel = true });
        });

        // The Aguardando pagamento prompt asserted below comes only from the broker's
        // CarteiraVirtual branch, so modalidade 4 takes that path. A cancel answer there yields a
        // refused payment.
        var resposta = await cliente.SendAsync("TEF", "EfetuarPagamento", new { identificadorTransacao = "t4", valorPagto = 5m, modalidade = 4 }).Limitar();

        Assert.Equal("Aguardando pagamento", recebida!.Payload.GetProperty("Operacao").GetString());
        var valor = resposta!.Payload.GetProperty("Value");
        Assert.False(valor.GetProperty("Sucesso").GetBoolean());
        Assert.Equal("Operação cancelada.", valor.GetProperty("TextoEspecialOperador").GetString());
    }

    [Fact]
    public async Task MensagensForaDeContextoChegamAosEventos()
    {
        await using var cliente = await Conectar();
        var rejeitada = new TaskCompletionSource<BrokerMessage>();
        var naoTratada = new TaskCompletionSource<BrokerMessage>();
        // TrySetResult keeps only the first message, since later ones such as
        // QuandoFinalizarOperacao also arrive unhandled.
        cliente.MessageRejected += async msg => rejeitada.TrySetResult(msg);
        cliente.UnhandledMessage += async msg => naoTratada.TrySetResult(msg);

        // No prompt waits on this RequestId, so the broker answers with an Error that is expected
        // on MessageRejected.
        await cliente.SendResponse(new { RequestId = "nenhum" }).Limitar();
        var erro = await rejeitada.Task.Limitar();
        Assert.Equal("Error", erro.Function);
        Assert.Equal("Nenhuma pergunta aguarda esta resposta.", erro.Payload.Deserialize<TcpError>()!.Message);

        await cliente.InitializeComponent("TEF", new { Modelo = 1 }).Limitar();
        // The broker notifies QuandoExibirMensagem for every administrative operation. No handler
        // is registered for it, so it reaches UnhandledMessage.
        await cliente.SendAsync("TEF", "EfetuarAdministrativa", new { operacao = 3 }).Limitar();
        var mensagem = await naoTratada.Task.Limitar();
        Assert.Equal("QuandoExibirMensagem", mensagem.Function);
    }
}
