using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace Cybevia.Framework.TCP;

public class JsonTcpClient : IAsyncDisposable
{
    public const string MODULE_SYSTEM = nameof(System);
    public const string RESPONSE = "Response";

    private TcpClient _tcp = null!;
    private StreamReader _reader = null!;
    private StreamWriter _writer = null!;
    private readonly ConcurrentDictionary<string, TaskCompletionSource<BrokerMessage>> _pending = new();
    private ConcurrentDictionary<string, Func<BrokerMessage, Task>> _handlers = new();
    private CancellationTokenSource _cts = null!;
    private readonly SemaphoreSlim _writeLock = new(1, 1);

    public string Host { get; init; } = "127.0.0.1";
    public int Port { get; init; } = 9820;

    /// <summary>
    /// Evento disparado quando uma resposta com Function = Error é recebida,
    /// mas não corresponde a nenhuma requisição pendente (fora do contexto).
    /// </summary>
    public event Func<BrokerMessage, Task>? MessageRejected;

    /// <summary>
    /// Evento disparado quando uma mensagem é recebida mas não tem nenhuma
    /// requisição pendente nem handler registrado — independente de ser Error ou não.
    /// </summary>
    public event Func<BrokerMessage, Task>? UnhandledMessage;

    public bool IsConnected => _tcp?.Connected ?? false;

    public JsonTcpClient(
        string? host = null,
        int? port = null
    )
    {
        if (host != null) Host = host;
        if (port.HasValue) Port = port.Value;
    }

    public async Task ConnectAsync(
        string clientId,
        CancellationToken ct = default
    )
    {
        _tcp = new TcpClient();
        await _tcp.ConnectAsync(Host, Port, ct);
        _reader = new StreamReader(_tcp.GetStream(), Encoding.UTF8);
        // UTF8Encoding(false) omits the BOM so the first line sent is plain JSON; AutoFlush sends
        // each line immediately.
        _writer = new StreamWriter(_tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };

        var registerMessage = new BrokerMessage
        {
            Component = MODULE_SYSTEM,
            Function = "Register",
            Payload = JsonSerializer.SerializeToElement(new { ClientId = clientId })
        };

        await _writer.WriteLineAsync(registerMessage.ToJson());

        _cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // Started only after Register is written, so the registration is the first frame the
        // server sees.
        _ = Task.Run(() => ReceiveLoopAsync(_cts.Token));
    }

    /// <summary>
    /// Envia um comando com uma mensagem simples no payload, aguarda e recebe uma resposta.
    /// Lança uma exceção se ocorrer algum erro no servidor.
    /// </summary>
    public async Task InitializeComponent(
        string component,
        object? parameters = null
    )
    {
        var result = await SendAsync(
            component,
            "Initialize",
            parameters
        );

        if (string.IsNullOrEmpty(result?.Function))
            throw new ApplicationException("Resultado não retornado no servidor.");
        if (result.Function == "Error")
        {
            var error = JsonSerializer.Deserialize<TcpError>(result.Payload);

            throw new ApplicationException(error?.Message ?? "Erro desconhecido ao enviar mensagem para o servidor.");
        }
    }

    /// <summary>
    /// Envia uma requisição para o servidor, usado em cenarios do servidor iniciar uma requisição
    /// e o cliente precisa retornar uma resposta.
    /// Neste caso não é necessário inicar o serivico como no Initialize no caso do InitializeComponent.
    /// Todo Response é enviado para o sistema.
    /// Um caso de exemplo de uso é o Chamador de DLLs, onde o servidor inicia uma chamada de um método na DLL,
    /// e o cliente precisa enviar a resposta com os dados trocados entre a DLL e o que chamou ela.
    /// </summary>
    /// <param name="parameters"></param>
    /// <returns></returns>
    public async Task SendResponse(object? parameters = null)
    {
        // Fire-and-forget: the broker's acknowledgement, if any, reaches MessageRejected or
        // UnhandledMessage instead.
        await SendAsync(
            MODULE_SYSTEM,
            RESPONSE,
            parameters,
            waitResponse: false
        );
    }

    /// <summary>
    /// Envia um comando com uma mensagem simples no payload, aguarda e recebe uma resposta.
    /// Lança uma exceção se ocorrer algum erro no servidor.
    /// </summary>
    public Task<BrokerMessage?> SendAsync(
        string module,
        string function,
        object? parameters = null,
        bool waitResponse = true,
        CancellationToken ct = default
    ) =>
        SendAsync(
            new BrokerMessage
            {
                Component = module,
                Function = function,
                Payload = parameters == null
                    ? default
                    : JsonSerializer.SerializeToElement(parameters)
            },
            waitResponse,
            ct
        );

    /// <summary>
    /// Envia uma mensagem com uma parte personalizada de mensagem e resposta no payload.
    /// Lança uma exceção se ocorrer algum erro no servidor.
    /// </summary>
    public async Task<BrokerMessage?> SendAsync(
        BrokerMessage message,
        bool waitResponse = true,
        CancellationToken ct = default
    )
    {
        Task<BrokerMessage>? responseTask = null;

        if (waitResponse)
        {
            // RunContinuationsAsynchronously keeps awaiting callers from running synchronously on
            // the receive loop when the reply arrives.
            var tcs = new TaskCompletionSource<BrokerMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Registered before writing so a reply that arrives immediately still finds its entry.
            _pending[message.RequestId] = tcs;
            responseTask = tcs.Task;
        }

        try
        {
            // One write at a time, so concurrent senders, or a handler replying from the receive
            // loop, never interleave frames on the shared writer.
            await _writeLock.WaitAsync();
            try
            {
                await _writer.WriteLineAsync(message.ToJson());
            }
            finally
            {
                _writeLock.Release();
            }

            return responseTask is null ? null : await responseTask.WaitAsync(ct);
        }
        finally
        {
            // A failed write or a wait cancelled by ct removes the entry instead of leaving it in
            // _pending.
            if (responseTask != null) _pending.TryRemove(message.RequestId, out _);
        }
    }

    public void RegisterHandler(string module, string function, Func<BrokerMessage, Task> handler)
    {
        // Key must match the Component.Function lookup in the receive loop; registering the same
        // pair again replaces the handler.
        _handlers[$"{module}.{function}"] = handler;
    }

    private async Task ReceiveLoopAsync(CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                // ReadLineAsync takes no token here, so WaitAsync lets cancellation end the wait
                // without closing the stream.
                var line = await _reader.ReadLineAsync().WaitAsync(ct);
                // Null means the server closed the connection; the loop ends and pending requests
                // fail below.
                if (line == null) break;

                var msg = BrokerMessage.FromJson(line);

                // Pending replies take priority, so a server message that reuses a pending
                // RequestId completes that request instead of reaching a handler.
                if (_pending.TryRemove(msg.RequestId, out var tcs))
                {
                    tcs.TrySetResult(msg);
                }
                else if (msg.Function == "Error")
                {
                    // Mensagem fora do contexto: é um Error mas não corresponde a nenhum envio pendente
                    if (MessageRejected != null)
                        await MessageRejected(msg);
                }
                else if (_handlers.TryGetValue($"{msg.Component}.{msg.Function}", out var handler))
                {
                    // Handlers run inline on the receive loop, so a slow handler delays every
                    // later reply, and one that waits on a reply deadlocks.
                    await handler(msg);
                }
                else
                {
                    // Nenhum handler encontrado para a mensagem, seja ela resposta de função ou mensagem normal
                    if (UnhandledMessage != null)
                        await UnhandledMessage(msg);
                }
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception)
        {
            // The exception ends the loop and is stored on the discarded Task.Run task; pending
            // requests fail below.
            throw;
        }
        finally
        {
            // No reply can arrive once the loop ends, so every request still waiting fails here.
            foreach (var tcs in _pending.Values)
                tcs.TrySetException(new IOException("Recebimento de mensagens encerrado."));
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Cancelling first lets the receive loop exit as OperationCanceledException before the
        // reader is disposed.
        _cts?.Cancel();
        if (_writer != null) await _writer.DisposeAsync();
        _reader?.Dispose();
        _tcp?.Close();
    }
}
