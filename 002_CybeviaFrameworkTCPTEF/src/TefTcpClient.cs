/*
 * Client-side proxy for the broker's TEF module over a JsonTcpClient connection. Callers set Host,
 * Port and the configuration properties, which all write through to one TefConfig, then call
 * ConnectAsync, which creates the connection, registers one handler per event and connects with
 * ClientId, and then Inicializar, which passes that configuration on. Operations send a named
 * request and deserialize the reply payload. Broker callbacks arrive at the private handlers, each
 * of which deserializes the payload, raises the matching public event synchronously and, for the
 * prompt-style callbacks, replies with the values subscribers set, tagged with the request's
 * RequestId.
 */
using Cybevia.Framework.TCP.TEF.Data;
using Cybevia.Framework.TCP.TEF.Enums;
using Cybevia.Framework.TCP.TEF.Events;
using System.Text.Json;

namespace Cybevia.Framework.TCP.TEF;

public class TefTcpClient
{
    /// <summary>
    /// Module name used for every handler registration, for InitializeComponent and for every
    /// SendAsync call.
    /// </summary>
    private const string MODULE = "TEF";

    /// <summary>
    /// Null until ConnectAsync; Inicializar and every operation dereference it, so ConnectAsync has
    /// to run first.
    /// </summary>
    private JsonTcpClient _client;
    /// <summary>
    /// Starts with Modelo set to Nenhum; the wrapper properties below read and write this single
    /// instance, and it is the object Inicializar passes to InitializeComponent.
    /// </summary>
    private TefConfig _config = new TefConfig { Modelo = (int)TefModelo.Nenhum };

    /// <summary>
    /// A new GUID per instance, passed to the connection in ConnectAsync.
    /// </summary>
    public string ClientId { get; } = Guid.NewGuid().ToString();
    /// <summary>
    /// False before ConnectAsync, because _client is still null.
    /// </summary>
    public bool IsConnected => _client?.IsConnected ?? false;
    public string Host { get; set; }
    /// <summary>
    /// Port defaults to 9820, while Host has no default and must be set before the first
    /// ConnectAsync.
    /// </summary>
    public int Port { get; set; } = 9820;
    public bool Inicializado { get; private set; }

    /// <summary>
    /// Each wrapper casts between its enum and the int stored in _config; on a new instance Modelo
    /// reads back as TefModelo.Nenhum and ExibicaoQRCode as Texto.
    /// </summary>
    public TefModelo Modelo { get { return (TefModelo)_config.Modelo; } set { _config.Modelo = (int)value; } }
    public string PortaPinPad { get { return _config.PortaPinPad; } set { _config.PortaPinPad = value; } }
    public string EmpresaRazao { get { return _config.EmpresaRazao; } set { _config.EmpresaRazao = value; } }
    public string EmpresaCnpj { get { return _config.EmpresaCnpj; } set { _config.EmpresaCnpj = value; } }
    public TefTipoExibicaoQRCode ExibicaoQRCode { get { return (TefTipoExibicaoQRCode)_config.ExibicaoQRCode; } set { _config.ExibicaoQRCode = (int)value; } }

    // Lista de eventos que o app cliente da DLL poderá "escutar"
    public event EventHandler<QuandoExibirMensagemEventArgs> QuandoExibirMensagem;
    public event EventHandler<QuandoPerguntarMenuEventArgs> QuandoPerguntarMenu;
    public event EventHandler<QuandoPerguntarCampoEventArgs> QuandoPerguntarCampo;
    public event EventHandler<QuandoExibirQRCodeEventArgs> QuandoExibirQRCode;
    public event EventHandler<QuandoEsperarOperacaoEventArgs> QuandoEsperarOperacao;
    public event EventHandler<QuandoDetectarTransacaoPendenteEventArgs> QuandoDetectarTransacaoPendente;
    public event EventHandler<QuandoFinalizarOperacaoEventArgs> QuandoFinalizarOperacao;
    public event EventHandler<QuandoFinalizarTransacaoEventArgs> QuandoFinalizarTransacao;

    /// <summary>
    /// An existing _client is reused, so Host or Port changes after the first call are not picked
    /// up, while RegistrarHandlers still runs on every call.
    /// </summary>
    public async Task ConnectAsync()
    {
        if (_client == null) _client = new JsonTcpClient(Host, Port);
        RegistrarHandlers();
        await _client.ConnectAsync(ClientId);
    }

    /// <summary>
    /// Inicializado becomes true only after InitializeComponent completes, so it stays false if
    /// that call throws.
    /// </summary>
    public async Task Inicializar()
    {
        await _client.InitializeComponent(MODULE, _config);
        this.Inicializado = true;
    }


    /// <summary>
    /// Callbacks are keyed by nameof of each event, so renaming an event changes the name the
    /// handler is registered under.
    /// </summary>
    private void RegistrarHandlers()
    {
        _client.RegisterHandler(MODULE, nameof(QuandoExibirMensagem), QuandoExibirMensagemHandler);
        _client.RegisterHandler(MODULE, nameof(QuandoPerguntarMenu), QuandoPerguntarMenuHandler);
        _client.RegisterHandler(MODULE, nameof(QuandoPerguntarCampo), QuandoPerguntarCampoHandler);
        _client.RegisterHandler(MODULE, nameof(QuandoExibirQRCode), QuandoExibirQRCodeHandler);
        _client.RegisterHandler(MODULE, nameof(QuandoEsperarOperacao), QuandoEsperarOperacaoHandler);
        _client.RegisterHandler(MODULE, nameof(QuandoFinalizarOperacao), QuandoFinalizarOperacaoHandler);
        _client.RegisterHandler(MODULE, nameof(QuandoDetectarTransacaoPendente), QuandoDetectarTransacaoPendenteHandler);
        _client.RegisterHandler(MODULE, nameof(QuandoFinalizarTransacao), QuandoFinalizarTransacaoHandler);
    }

    /// <summary>
    /// A payload that deserializes to null, such as the JSON literal null, throws instead of
    /// raising the event; this callback sends no reply.
    /// </summary>
    private async Task QuandoExibirMensagemHandler(BrokerMessage message)
    {
        var e = JsonSerializer.Deserialize<QuandoExibirMensagemEventArgs>(message.Payload);
        if (e != null)
            QuandoExibirMensagem?.Invoke(this, e);
        else
            throw new ApplicationException("Erro ao converter mensagem recebida.");
    }

    private async Task QuandoExibirQRCodeHandler(BrokerMessage message)
    {
        var e = JsonSerializer.Deserialize<QuandoExibirQRCodeEventArgs>(message.Payload);
        if (e != null)
            QuandoExibirQRCode?.Invoke(this, e);
        else
            throw new ApplicationException("Erro ao converter mensagem de QRCode recebida.");
    }

    /// <summary>
    /// Invoke runs subscribers synchronously, so e.Cancelar read afterwards is what they set; with
    /// no subscriber the reply carries the deserialized value, false when the payload omits it.
    /// </summary>
    private async Task QuandoEsperarOperacaoHandler(BrokerMessage message)
    {
        var e = JsonSerializer.Deserialize<QuandoEsperarOperacaoEventArgs>(message.Payload);
        if (e != null)
        {
            QuandoEsperarOperacao?.Invoke(this, e);

            // O handler do Broker espera uma resposta para o LoopUi continuar
            var parameters = new { RequestId = message.RequestId, cancel = e.Cancelar };
            await _client.SendResponse(parameters);
        }
        else
            throw new ApplicationException("Erro ao converter mensagem recebida.");
    }

    /// <summary>
    /// Subscribers must set ItemSelecionado before their handler returns, since it is read right
    /// after Invoke; a value set later from asynchronous code is never sent.
    /// </summary>
    private async Task QuandoPerguntarMenuHandler(BrokerMessage message)
    {
        var e = JsonSerializer.Deserialize<QuandoPerguntarMenuEventArgs>(message.Payload);
        if (e != null)
        {
            QuandoPerguntarMenu?.Invoke(this, e);

            // O handler do Broker espera uma resposta para o LoopUi continuar
            var parameters = new { RequestId = message.RequestId, indice = e.ItemSelecionado };
            await _client.SendResponse(parameters);
        }
        else
            throw new ApplicationException("Erro ao converter mensagem recebida.");
    }

    /// <summary>
    /// Resposta, Cancelado and Validado are all read after Invoke, so with no subscriber the reply
    /// echoes whatever the payload contained.
    /// </summary>
    private async Task QuandoPerguntarCampoHandler(BrokerMessage message)
    {
        var e = JsonSerializer.Deserialize<QuandoPerguntarCampoEventArgs>(message.Payload);
        if (e != null)
        {
            QuandoPerguntarCampo?.Invoke(this, e);

            // O handler do Broker espera uma resposta para o LoopUi continuar
            var parameters = new { RequestId = message.RequestId, resposta = e.Resposta, cancelado = e.Cancelado, validado = e.Validado };
            await _client.SendResponse(parameters);
        }
        else
            throw new ApplicationException("Erro ao converter mensagem recebida.");
    }

    /// <summary>
    /// StatusTransacao is JsonIgnore'd, so unless a subscriber sets it the reply sends
    /// statusTransacao as 0.
    /// </summary>
    private async Task QuandoDetectarTransacaoPendenteHandler(BrokerMessage message)
    {
        var e = JsonSerializer.Deserialize<QuandoDetectarTransacaoPendenteEventArgs>(message.Payload);
        if (e != null)
        {
            QuandoDetectarTransacaoPendente?.Invoke(this, e);

            // O handler do Broker espera uma resposta para o LoopUi continuar
            var parameters = new { RequestId = message.RequestId, statusTransacao = (int)e.StatusTransacao, cancelado = e.Cancelado };
            await _client.SendResponse(parameters);
        }
        else
            throw new ApplicationException("Erro ao converter mensagem recebida.");
    }

    /// <summary>
    /// Raises the event only; no reply is sent to the broker.
    /// </summary>
    private async Task QuandoFinalizarOperacaoHandler(BrokerMessage message)
    {
        var e = JsonSerializer.Deserialize<QuandoFinalizarOperacaoEventArgs>(message.Payload);
        if (e != null)
            QuandoFinalizarOperacao?.Invoke(this, e);
        else
            throw new ApplicationException("Erro ao converter mensagem recebida.");
    }

    /// <summary>
    /// Raises the event only; no reply is sent to the broker.
    /// </summary>
    private async Task QuandoFinalizarTransacaoHandler(BrokerMessage message)
    {
        var e = JsonSerializer.Deserialize<QuandoFinalizarTransacaoEventArgs>(message.Payload);
        if (e != null)
            QuandoFinalizarTransacao?.Invoke(this, e);
        else
            throw new ApplicationException("Erro ao converter mensagem recebida.");
    }

    /// <summary>
    /// Returns string.Empty when no response arrives, but null when the payload deserializes to
    /// null or its Value is null, so callers see two different empty results.
    /// </summary>
    public async Task<string> ObterDadoPinPad(TefDadoPinPad tipoDado, int timeOut = 0, int minLength = 0, int maxLength = 0)
    {
        var parameters = new { tipoDado = tipoDado, timeOut = timeOut, minLength = minLength, maxLength = maxLength };
        var response = await _client.SendAsync(MODULE, "ObterDadoPinPad", parameters, true);

        if (response != null)
        {
            var result = JsonSerializer.Deserialize<TefResponse<string>>(response.Payload);
            return result?.Value;
        }

        return string.Empty;
    }

    /// <summary>
    /// The operation is sent as its int value; the reply is discarded and the method only awaits
    /// completion of SendAsync.
    /// </summary>
    public async Task EfetuarAdministrativa(TefOperacao operacao, string identificadorOperacao = null)
    {
        var parameters = new { operacao = (int)operacao, identificadorOperacao = identificadorOperacao };
        await _client.SendAsync(MODULE, "EfetuarAdministrativa", parameters, true);
    }

    /// <summary>
    /// The reply is discarded; the method only awaits completion of SendAsync.
    /// </summary>
    public async Task ExibirMensagemPinPad(string msgPinPad)
    {
        var parameters = new { msgPinPad = msgPinPad };
        await _client.SendAsync(MODULE, "ExibirMensagemPinPad", parameters, true);
    }

    // Basicamente igual ao ExibirMensagemPinPad, mas espera a resposta do usuário e retorna o indice da opcao escolhida
    public async Task<int> MenuPinPad(string titulo, List<string> opcoes, int timeout = 30000)
    {
        // Returns -1 both when no response arrives and when the payload deserializes to null;
        // otherwise it returns the deserialized int Value.
        var parameters = new { titulo = titulo, opcoes = opcoes, timeout = timeout };
        var response = await _client.SendAsync(MODULE, "MenuPinPad", parameters, true);

        if (response != null)
        {
            var result = JsonSerializer.Deserialize<TefResponse<int>>(response.Payload);
            return result?.Value ?? -1;
        }

        return -1;
    }

    // Retorna a confirmacao de Sucesso ou nao
    public async Task<TefResponse<TefACBrTEFResp>?> EfetuarPagamento(string? identificadorTransacao, decimal? valorPagto = 0, int modalidade = 0, int[] cartoesAceitos = null, int financiamento = 0, int parcelas = 0, DateTime? dataPreDatado = null, string? dadosAdicionais = null)
    {
        // A null valorPagto is sent as 0 through GetValueOrDefault, and a null cartoesAceitos as
        // an empty array, while dataPreDatado and dadosAdicionais are sent as given, null
        // included.
        var parameters = new
        {
            identificadorTransacao = identificadorTransacao,
            valorPagto = valorPagto.GetValueOrDefault(),
            modalidade = modalidade,
            cartoesAceitos = cartoesAceitos ?? [],
            financiamento = financiamento,
            parcelas = parcelas,
            dataPreDatado = dataPreDatado,
            dadosAdicionais = dadosAdicionais
        };

        var response = await _client.SendAsync(MODULE, "EfetuarPagamento", parameters, true);

        // The whole TefResponse is returned, not just its value, so callers must check for null
        // here and when no response arrives.
        if (response != null)
            return JsonSerializer.Deserialize<TefResponse<TefACBrTEFResp>>(response.Payload);

        return null;
    }


    // Retorna a confirmacao de Sucesso ou nao
    public async Task<TefResponse<bool>?> CancelarPagamento(string NSU, string codigoAutorizacaoTransacao, DateTime dataHoraTransacao, decimal valorPagto, string codigoFinalizacao, string rede)
    {
        // Every argument is sent unchanged with no defaults, and the method returns null when no
        // response arrives.
        var parameters = new { NSU = NSU, codigoAutorizacaoTransacao = codigoAutorizacaoTransacao, dataHoraTransacao = dataHoraTransacao, valorPagto = valorPagto, codigoFinalizacao = codigoFinalizacao, rede = rede };
        var response = await _client.SendAsync(MODULE, "CancelarPagamento", parameters, true);

        if (response != null)
            return JsonSerializer.Deserialize<TefResponse<bool>>(response.Payload);

        return null;
    }
}
