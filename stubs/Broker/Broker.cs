// Stand-in for the message broker that JsonTcpClient and TefTcpClient talk to, with its TEF
// component and pinpad: the real broker and payment terminal can't be had here. It listens on
// 127.0.0.1, exchanges one BrokerMessage JSON per line and computes every answer from what the
// client sent. The pinpad is a TextReader/TextWriter pair (the console when run by hand).
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Cybevia.Framework.TCP;
using Cybevia.Framework.TCP.TEF;
using Cybevia.Framework.TCP.TEF.Data;
using Cybevia.Framework.TCP.TEF.Enums;
using Cybevia.Framework.TCP.TEF.Events;

namespace Cybevia.Stubs;

public class Broker : IDisposable
{
    private const string MODULE = "TEF";
    private static readonly JsonSerializerOptions Opcoes = new() { PropertyNameCaseInsensitive = true };

    private readonly TextReader _pinPadEntrada;
    private readonly TextWriter _pinPadSaida;
    private readonly List<Transacao> _transacoes = new();
    private int _nsu;
    private TcpListener _listener = null!;

    public int Porta => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public Broker(TextReader pinPadEntrada, TextWriter pinPadSaida)
    {
        _pinPadEntrada = pinPadEntrada;
        _pinPadSaida = TextWriter.Synchronized(pinPadSaida);
    }

    public void Iniciar(int porta)
    {
        _listener = new TcpListener(IPAddress.Loopback, porta);
        _listener.Start();
        _ = Task.Run(async () =>
        {
            try
            {
                while (true)
                    _ = new Conexao(this, await _listener.AcceptTcpClientAsync()).LerAsync();
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        });
    }

    public void Dispose() => _listener.Stop();

    private void ExibirPinPad(string texto) => _pinPadSaida.WriteLine($"[PinPad] {texto}");

    private int MenuPinPad(string titulo, string[] opcoes)
    {
        lock (_pinPadEntrada)
        {
            ExibirPinPad(titulo);
            for (var i = 0; i < opcoes.Length; i++)
                ExibirPinPad($"{i + 1} - {opcoes[i]}");
            return int.TryParse(_pinPadEntrada.ReadLine(), out var n) && n >= 1 && n <= opcoes.Length ? n - 1 : -1;
        }
    }

    private string? ObterDadoPinPad(TefDadoPinPad tipoDado, int minLength, int maxLength)
    {
        lock (_pinPadEntrada)
        {
            ExibirPinPad(tipoDado.ToString());
            string? linha;
            while ((linha = _pinPadEntrada.ReadLine()) != null && (linha.Length < minLength || (maxLength > 0 && linha.Length > maxLength))) { }
            return linha;
        }
    }

    private Transacao? Pendente(string? identificador)
    {
        lock (_transacoes)
            return _transacoes.LastOrDefault(t => t.Resposta.Finalizacao == identificador && !t.Cancelada && !t.Confirmada);
    }

    private TefACBrTEFResp? UltimaAprovada()
    {
        lock (_transacoes)
            return _transacoes.LastOrDefault()?.Resposta;
    }

    private bool Cancelar(Func<TefACBrTEFResp, bool> filtro)
    {
        lock (_transacoes)
        {
            var transacao = _transacoes.FirstOrDefault(t => !t.Cancelada && filtro(t.Resposta));
            if (transacao != null)
                transacao.Cancelada = true;
            return transacao != null;
        }
    }

    private TefACBrTEFResp Aprovar(Pagamento pagamento, string opcao, string? digitos, TefConfig config)
    {
        lock (_transacoes)
        {
            var nsu = (++_nsu).ToString("D6");
            var autorizacao = (_nsu * 7919L % 1000000).ToString("D6");
            var valor = pagamento.ValorPagto.ToString("F2", CultureInfo.InvariantCulture);
            var resposta = new TefACBrTEFResp
            {
                Sucesso = true,
                NSU = nsu,
                CodigoAutorizacaoTransacao = autorizacao,
                ValorTotal = pagamento.ValorPagto,
                ValorOriginal = pagamento.ValorPagto,
                QtdParcelas = pagamento.Parcelas,
                ModalidadePagto = opcao,
                Rede = ((TefModelo)config.Modelo).ToString(),
                Finalizacao = pagamento.IdentificadorTransacao,
                StatusTransacao = "Aprovada",
                Confirmar = true,
                DataHoraTransacaoLocal = DateTime.Now,
                TextoEspecialOperador = "Transação aprovada.",
                ImagemComprovante2aVia = string.Join('\n',
                    config.EmpresaRazao,
                    $"CNPJ: {config.EmpresaCnpj}",
                    digitos == null ? opcao : $"{opcao} **** {digitos}",
                    $"VALOR: R$ {valor}  PARCELAS: {pagamento.Parcelas}",
                    $"NSU: {nsu}  AUT: {autorizacao}")
            };
            _transacoes.Add(new Transacao { Resposta = resposta });
            return resposta;
        }
    }

    private static TefACBrTEFResp Negar(string motivo) =>
        new() { Sucesso = false, StatusTransacao = "Negada", TextoEspecialOperador = motivo };

    private class Transacao
    {
        public TefACBrTEFResp Resposta { get; init; } = null!;
        public bool Cancelada { get; set; }
        public bool Confirmada { get; set; }
    }

    // Payloads as TefTcpClient writes them; read without regard to case.
    private record Pagamento(string? IdentificadorTransacao, decimal ValorPagto, int Modalidade, int[]? CartoesAceitos, int Parcelas);
    private record Cancelamento(string NSU, string CodigoAutorizacaoTransacao, decimal ValorPagto);
    private record Administrativa(int Operacao, string? IdentificadorOperacao);
    private record Menu(string Titulo, string[] Opcoes);
    private record DadoPinPad(int TipoDado, int MinLength, int MaxLength);
    private record MensagemPinPad(string MsgPinPad);
    private record RespostaPrompt(int Indice, bool Cancel, string? Resposta, bool Cancelado, int StatusTransacao);

    private class Conexao
    {
        private readonly Broker _broker;
        private readonly StreamReader _reader;
        private readonly StreamWriter _writer;
        private readonly SemaphoreSlim _escrita = new(1, 1);
        private readonly ConcurrentDictionary<string, TaskCompletionSource<JsonElement>> _prompts = new();
        private TefConfig? _config;

        public Conexao(Broker broker, TcpClient tcp)
        {
            _broker = broker;
            _reader = new StreamReader(tcp.GetStream(), Encoding.UTF8);
            _writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
        }

        public async Task LerAsync()
        {
            try
            {
                string? linha;
                while ((linha = await _reader.ReadLineAsync()) != null)
                {
                    var msg = BrokerMessage.FromJson(linha);
                    _ = Task.Run(() => ProcessarAsync(msg));
                }
            }
            catch (IOException) { }
            finally { _reader.Dispose(); }
        }

        private async Task Enviar(BrokerMessage msg)
        {
            await _escrita.WaitAsync();
            try { await _writer.WriteLineAsync(msg.ToJson()); }
            catch (IOException) { }
            finally { _escrita.Release(); }
        }

        private Task Responder(BrokerMessage pedido, object? valor) => Enviar(pedido with
        {
            Payload = JsonSerializer.SerializeToElement(new TefResponse<object?> { Value = valor })
        });

        private Task Notificar(string funcao, object args) => Enviar(new BrokerMessage
        {
            Component = MODULE,
            Function = funcao,
            Payload = JsonSerializer.SerializeToElement(args)
        });

        private async Task<RespostaPrompt> Perguntar(string funcao, object args)
        {
            var msg = new BrokerMessage { Component = MODULE, Function = funcao, Payload = JsonSerializer.SerializeToElement(args) };
            var tcs = new TaskCompletionSource<JsonElement>(TaskCreationOptions.RunContinuationsAsynchronously);
            _prompts[msg.RequestId] = tcs;
            await Enviar(msg);
            return (await tcs.Task).Deserialize<RespostaPrompt>(Opcoes)!;
        }

        private static T Ler<T>(BrokerMessage msg) => msg.Payload.Deserialize<T>(Opcoes)!;

        private async Task ProcessarAsync(BrokerMessage msg)
        {
            try
            {
                if (msg.Component == JsonTcpClient.MODULE_SYSTEM && msg.Function == "Register")
                    _broker._pinPadSaida.WriteLine($"Cliente registrado: {msg.Payload.GetProperty("ClientId").GetString()}");
                else if (msg.Component == JsonTcpClient.MODULE_SYSTEM && msg.Function == JsonTcpClient.RESPONSE)
                    await ReceberResposta(msg);
                else if (msg.Component != MODULE)
                    await Erro(msg, $"Componente {msg.Component} desconhecido.");
                else if (msg.Function == "Initialize")
                {
                    var config = Ler<TefConfig>(msg);
                    if (config.Modelo != (int)TefModelo.PayGoWeb && config.Modelo != (int)TefModelo.CliSiTEF)
                        await Erro(msg, $"Modelo de TEF {config.Modelo} não suportado.");
                    else
                    {
                        _config = config;
                        await Responder(msg, true);
                    }
                }
                else if (_config == null)
                    await Erro(msg, "TEF não inicializado.");
                else
                    await ProcessarTef(msg);
            }
            catch (Exception ex)
            {
                await Erro(msg, ex.Message);
            }
        }

        private Task Erro(BrokerMessage pedido, string mensagem) => Enviar(pedido with
        {
            Function = "Error",
            Payload = JsonSerializer.SerializeToElement(new TcpError { Code = "Erro", Message = mensagem })
        });

        private async Task ReceberResposta(BrokerMessage msg)
        {
            var id = msg.Payload.ValueKind == JsonValueKind.Object && msg.Payload.TryGetProperty("RequestId", out var r) ? r.GetString() : null;
            if (id != null && _prompts.TryRemove(id, out var tcs))
            {
                tcs.SetResult(msg.Payload);
                await Enviar(new BrokerMessage { RequestId = msg.RequestId, Component = JsonTcpClient.MODULE_SYSTEM, Function = JsonTcpClient.RESPONSE });
            }
            else
                await Erro(msg, "Nenhuma pergunta aguarda esta resposta.");
        }

        private async Task ProcessarTef(BrokerMessage msg)
        {
            switch (msg.Function)
            {
                case "EfetuarPagamento":
                    await Responder(msg, await EfetuarPagamento(Ler<Pagamento>(msg)));
                    break;
                case "CancelarPagamento":
                    var c = Ler<Cancelamento>(msg);
                    await Responder(msg, _broker.Cancelar(t => t.NSU == c.NSU && t.CodigoAutorizacaoTransacao == c.CodigoAutorizacaoTransacao && t.ValorTotal == c.ValorPagto));
                    break;
                case "EfetuarAdministrativa":
                    await Responder(msg, await EfetuarAdministrativa(Ler<Administrativa>(msg)));
                    break;
                case "ExibirMensagemPinPad":
                    _broker.ExibirPinPad(Ler<MensagemPinPad>(msg).MsgPinPad);
                    await Responder(msg, true);
                    break;
                case "MenuPinPad":
                    var menu = Ler<Menu>(msg);
                    await Responder(msg, _broker.MenuPinPad(menu.Titulo, menu.Opcoes));
                    break;
                case "ObterDadoPinPad":
                    var dado = Ler<DadoPinPad>(msg);
                    await Responder(msg, _broker.ObterDadoPinPad((TefDadoPinPad)dado.TipoDado, dado.MinLength, dado.MaxLength));
                    break;
                default:
                    await Erro(msg, $"Função TEF.{msg.Function} desconhecida.");
                    break;
            }
        }

        private async Task<TefACBrTEFResp> EfetuarPagamento(Pagamento pagamento)
        {
            var pendente = _broker.Pendente(pagamento.IdentificadorTransacao);
            if (pendente != null)
            {
                var r = await Perguntar(nameof(TefTcpClient.QuandoDetectarTransacaoPendente), new QuandoDetectarTransacaoPendenteEventArgs
                {
                    RespostaTEF = pendente.Resposta,
                    MsgErro = $"Transação {pendente.Resposta.NSU} pendente."
                });
                lock (_broker._transacoes)
                {
                    if (r.Cancelado || r.StatusTransacao >= (int)TefStatusTransacao.ErroImpressao)
                        pendente.Cancelada = true;
                    else
                        pendente.Confirmada = true;
                }
            }

            var resposta = await Autorizar(pagamento);
            await Notificar(nameof(TefTcpClient.QuandoFinalizarTransacao), new QuandoFinalizarTransacaoEventArgs { Status = resposta.StatusTransacao, RespostaTEF = resposta });
            return resposta;
        }

        private async Task<TefACBrTEFResp> Autorizar(Pagamento pagamento)
        {
            if (pagamento.ValorPagto <= 0)
                return Negar("Valor inválido.");

            var valor = pagamento.ValorPagto.ToString("F2", CultureInfo.InvariantCulture);
            await Notificar(nameof(TefTcpClient.QuandoExibirMensagem), new QuandoExibirMensagemEventArgs { Terminal = TefApiTela.TelaOperador, Mensagem = $"Valor: R$ {valor}" });

            if (pagamento.Modalidade == (int)TefModalidadePagamento.CarteiraVirtual)
            {
                var qrCode = $"pagamento:{pagamento.IdentificadorTransacao}:{valor}";
                if (_config!.ExibicaoQRCode == (int)TefTipoExibicaoQRCode.PinPad)
                    _broker.ExibirPinPad(qrCode);
                else
                    await Notificar(nameof(TefTcpClient.QuandoExibirQRCode), new QuandoExibirQRCodeEventArgs { DadosQRCode = qrCode });

                var espera = await Perguntar(nameof(TefTcpClient.QuandoEsperarOperacao), new QuandoEsperarOperacaoEventArgs { Operacao = "Aguardando pagamento" });
                return espera.Cancel
                    ? Negar("Operação cancelada.")
                    : _broker.Aprovar(pagamento, nameof(TefModalidadePagamento.CarteiraVirtual), null, _config);
            }

            int[] cartoes = pagamento.CartoesAceitos is { Length: > 0 } aceitos ? aceitos : [(int)TefTipoCartao.Credito, (int)TefTipoCartao.Debito];
            var opcoes = cartoes.Select(c => ((TefTipoCartao)c).ToString()).ToArray();
            var indice = (await Perguntar(nameof(TefTcpClient.QuandoPerguntarMenu), new QuandoPerguntarMenuEventArgs { Titulo = "Tipo de cartão", Opcoes = opcoes })).Indice;
            if (indice < 0 || indice >= opcoes.Length)
                return Negar("Opção inválida.");

            var campo = await Perguntar(nameof(TefTcpClient.QuandoPerguntarCampo), new QuandoPerguntarCampoEventArgs
            {
                DefinicaoCampo = new TefDefinicaoCampo { TituloPergunta = "Últimos 4 dígitos do cartão", TipoEntrada = TefTipoEntrada.Numerico, TamanhoMinimo = 4, TamanhoMaximo = 4 }
            });
            if (campo.Cancelado)
                return Negar("Operação cancelada.");
            if (campo.Resposta is not { Length: 4 } digitos || !digitos.All(char.IsAsciiDigit))
                return Negar("Dado inválido.");

            return _broker.Aprovar(pagamento, opcoes[indice], digitos, _config!);
        }

        private async Task<bool> EfetuarAdministrativa(Administrativa administrativa)
        {
            var operacao = (TefOperacao)administrativa.Operacao;
            await Notificar(nameof(TefTcpClient.QuandoExibirMensagem), new QuandoExibirMensagemEventArgs { Terminal = TefApiTela.TelaOperador, Mensagem = operacao.ToString() });

            var resposta = operacao switch
            {
                _ when operacao == TefOperacao.Nenhuma || !Enum.IsDefined(operacao) => Negar("Operação inválida."),
                TefOperacao.Reimpressao => _broker.UltimaAprovada() ?? Negar("Nenhuma transação para reimprimir."),
                TefOperacao.Cancelamento => _broker.Cancelar(t => t.NSU == administrativa.IdentificadorOperacao)
                    ? new TefACBrTEFResp { Sucesso = true, NSU = administrativa.IdentificadorOperacao, TextoEspecialOperador = "Transação cancelada." }
                    : Negar("Transação não encontrada."),
                _ => new TefACBrTEFResp { Sucesso = true, TextoEspecialOperador = operacao.ToString() }
            };
            await Notificar(nameof(TefTcpClient.QuandoFinalizarOperacao), new QuandoFinalizarOperacaoEventArgs { RespostaTEF = resposta });
            return resposta.Sucesso;
        }
    }
}
