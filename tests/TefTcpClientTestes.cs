using Cybevia.Framework.TCP.TEF;
using Cybevia.Framework.TCP.TEF.Data;
using Cybevia.Framework.TCP.TEF.Enums;
using Cybevia.Framework.TCP.TEF.Events;
using Xunit;

namespace Cybevia.Testes;

public class TefTcpClientTestes : ComBroker
{
    /// <summary>
    /// Connects a client to the broker's port. Passing inicializar as false leaves Inicializar to
    /// the caller, which is how ConectaEInicializa checks that TefModelo.Nenhum makes Inicializar
    /// throw and leaves Inicializado false.
    /// </summary>
    private async Task<TefTcpClient> Conectar(TefModelo modelo = TefModelo.PayGoWeb, bool inicializar = true)
    {
        var tef = new TefTcpClient
        {
            Host = "127.0.0.1",
            Port = _broker.Porta,
            Modelo = modelo,
            EmpresaRazao = "Loja Teste",
            EmpresaCnpj = "11.222.333/0001-44",
            ExibicaoQRCode = TefTipoExibicaoQRCode.Aplicacao
        };
        await tef.ConnectAsync().Limitar();
        if (inicializar)
            await tef.Inicializar().Limitar();
        return tef;
    }

    /// <summary>
    /// Answers every menu with its first item (index 0) and every field with "1234" marked as
    /// validated, so card payments run without further input.
    /// </summary>
    private static void ResponderCartao(TefTcpClient tef)
    {
        tef.QuandoPerguntarMenu += (s, e) => e.ItemSelecionado = 0;
        tef.QuandoPerguntarCampo += (s, e) => { e.Resposta = "1234"; e.Validado = true; };
    }

    /// <summary>
    /// Makes a card payment with default options. The null-forgiving Value unwrap throws
    /// InvalidOperationException at this point if the client returns no response.
    /// </summary>
    private static async Task<TefACBrTEFResp> Pagar(TefTcpClient tef, string identificador, decimal valor) =>
        (await tef.EfetuarPagamento(identificador, valor, (int)TefModalidadePagamento.Cartao).Limitar())!.Value;

    [Fact]
    public async Task ConectaEInicializa()
    {
        var tef = await Conectar();
        Assert.True(tef.IsConnected);
        Assert.True(tef.Inicializado);
        // Polls the pin pad text until the registration line carrying this client's ClientId
        // appears; SpinUntil returns false when Limite.Tempo runs out first.
        Assert.True(SpinWait.SpinUntil(() => _pinPad.ToString().Contains($"Cliente registrado: {tef.ClientId}"), Limite.Tempo));

        var semModelo = await Conectar(TefModelo.Nenhum, inicializar: false);
        await Assert.ThrowsAsync<ApplicationException>(() => semModelo.Inicializar().Limitar());
        Assert.False(semModelo.Inicializado);
    }

    [Fact]
    public async Task PagamentoComCartaoRespondidoPelosEventos()
    {
        var tef = await Conectar();
        var mensagens = new List<QuandoExibirMensagemEventArgs>();
        QuandoFinalizarTransacaoEventArgs? finalizada = null;
        string[]? opcoes = null;
        tef.QuandoExibirMensagem += (s, e) => mensagens.Add(e);
        // Index 1 selects the second option offered, which is Voucher here. The ModalidadePagto
        // and receipt assertions below depend on that choice.
        tef.QuandoPerguntarMenu += (s, e) => { opcoes = e.Opcoes; e.ItemSelecionado = 1; };
        tef.QuandoPerguntarCampo += (s, e) => { e.Resposta = "4321"; e.Validado = true; };
        tef.QuandoFinalizarTransacao += (s, e) => finalizada = e;

        var resposta = (await tef.EfetuarPagamento("venda-1", 25.90m, (int)TefModalidadePagamento.Cartao, [(int)TefTipoCartao.Credito, (int)TefTipoCartao.Voucher], parcelas: 2).Limitar())!.Value;

        Assert.Equal(["Credito", "Voucher"], opcoes);
        // Assert.Single also requires that exactly one message was shown during the payment.
        Assert.Equal(TefApiTela.TelaOperador, Assert.Single(mensagens).Terminal);
        Assert.True(resposta.Sucesso);
        Assert.Equal(25.90m, resposta.ValorTotal);
        Assert.Equal(2, resposta.QtdParcelas);
        Assert.Equal("Voucher", resposta.ModalidadePagto);
        Assert.Equal("PayGoWeb", resposta.Rede);
        Assert.Equal("venda-1", resposta.Finalizacao);
        Assert.Contains("Voucher **** 4321", resposta.ImagemComprovante2aVia);
        Assert.Contains("Loja Teste", resposta.ImagemComprovante2aVia);
        Assert.Equal(resposta.NSU, finalizada!.RespostaTEF.NSU);
    }

    [Fact]
    public async Task CampoCanceladoNegaOPagamento()
    {
        var tef = await Conectar();
        tef.QuandoPerguntarCampo += (s, e) => e.Cancelado = true;

        var resposta = await Pagar(tef, "venda-2", 10m);

        Assert.False(resposta.Sucesso);
        Assert.Equal("Operação cancelada.", resposta.TextoEspecialOperador);
    }

    [Fact]
    public async Task PagamentoComCarteiraVirtual()
    {
        var tef = await Conectar();
        string? qrCode = null;
        var cancelar = false;
        tef.QuandoExibirQRCode += (s, e) => qrCode = e.DadosQRCode;
        // The handler reads cancelar at each wait, so setting it to true before the second payment
        // makes that payment fail while the first one is approved.
        tef.QuandoEsperarOperacao += (s, e) => e.Cancelar = cancelar;

        var aprovada = (await tef.EfetuarPagamento("qr-1", 12.5m, (int)TefModalidadePagamento.CarteiraVirtual).Limitar())!.Value;
        Assert.True(aprovada.Sucesso);
        Assert.Equal("CarteiraVirtual", aprovada.ModalidadePagto);
        Assert.Contains("qr-1", qrCode);
        // The QR data is expected to show the amount with two decimals, so 12.5m appears as
        // "12.50".
        Assert.Contains("12.50", qrCode);

        cancelar = true;
        var cancelada = (await tef.EfetuarPagamento("qr-2", 12.5m, (int)TefModalidadePagamento.CarteiraVirtual).Limitar())!.Value;
        Assert.False(cancelada.Sucesso);
    }

    [Fact]
    public async Task TransacaoPendenteDesfeitaOuConfirmada()
    {
        var tef = await Conectar();
        ResponderCartao(tef);
        var pendentes = new List<string>();
        var desfazer = true;
        tef.QuandoDetectarTransacaoPendente += (s, e) =>
        {
            pendentes.Add(e.RespostaTEF.NSU);
            e.Cancelado = desfazer;
            e.StatusTransacao = TefStatusTransacao.SucessoManual;
        };

        var primeira = await Pagar(tef, "venda-3", 10m);
        var segunda = await Pagar(tef, "venda-3", 11m);
        desfazer = false;
        await Pagar(tef, "venda-3", 12m);

        // Reusing "venda-3" is expected to raise the pending event once for each earlier payment.
        // The first payment is undone because Cancelado is true, so it cannot be cancelled. The
        // second is kept because Cancelado is false, so it can be.
        Assert.Equal([primeira.NSU, segunda.NSU], pendentes);
        Assert.False(await Cancelar(tef, primeira));
        Assert.True(await Cancelar(tef, segunda));
    }

    /// <summary>
    /// Sends back the fields that identify the payment. The null-forgiving Value on
    /// DataHoraTransacaoLocal throws if the response has no local time.
    /// </summary>
    private static async Task<bool> Cancelar(TefTcpClient tef, TefACBrTEFResp pagamento) =>
        (await tef.CancelarPagamento(pagamento.NSU, pagamento.CodigoAutorizacaoTransacao, pagamento.DataHoraTransacaoLocal!.Value, pagamento.ValorTotal, pagamento.Finalizacao, pagamento.Rede).Limitar())!.Value;

    [Fact]
    public async Task CancelaPagamentoUmaVez()
    {
        var tef = await Conectar();
        ResponderCartao(tef);
        var pagamento = await Pagar(tef, "venda-4", 30m);

        Assert.True(await Cancelar(tef, pagamento));
        // Cancelling the same payment a second time is expected to be refused.
        Assert.False(await Cancelar(tef, pagamento));
    }

    [Fact]
    public async Task OperacaoAdministrativaFinalizaPeloEvento()
    {
        var tef = await Conectar();
        ResponderCartao(tef);
        var pagamento = await Pagar(tef, "venda-5", 40m);
        TefACBrTEFResp? resultado = null;
        tef.QuandoFinalizarOperacao += (s, e) => resultado = e.RespostaTEF;

        // The result arrives through QuandoFinalizarOperacao, not as a return value. Once the
        // administrative cancellation succeeds, a later CancelarPagamento on that payment must
        // fail.
        await tef.EfetuarAdministrativa(TefOperacao.Cancelamento, pagamento.NSU).Limitar();

        Assert.True(resultado!.Sucesso);
        Assert.Equal(pagamento.NSU, resultado.NSU);
        Assert.False(await Cancelar(tef, pagamento));
    }

    [Fact]
    public async Task PinPadExibeMenuEDado()
    {
        // The pin pad replies, one line per answer as the assertions read them: "2" gives menu
        // index 1, "abc" is not accepted as the code, "12345" is returned, and "x" makes the
        // second menu return -1.
        IniciarBroker("2\nabc\n12345\nx\n");
        var tef = await Conectar();

        await tef.ExibirMensagemPinPad("Insira o cartão").Limitar();
        var escolhido = await tef.MenuPinPad("Parcelas", ["1x", "2x", "3x"]).Limitar();
        var dado = await tef.ObterDadoPinPad(TefDadoPinPad.CodSeguranca, minLength: 4, maxLength: 5).Limitar();
        var nenhum = await tef.MenuPinPad("Parcelas", ["1x", "2x"]).Limitar();

        Assert.Contains("[PinPad] Insira o cartão", _pinPad.ToString());
        Assert.Equal(1, escolhido);
        Assert.Equal("12345", dado);
        Assert.Equal(-1, nenhum);
    }
}
