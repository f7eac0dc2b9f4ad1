// Exemplo: dotnet run --project 002_CybeviaFrameworkTCPTEF/example -- VALOR [MODALIDADE]
// (MODALIDADE: Cartao ou CarteiraVirtual). O broker atende em 127.0.0.1:9820.
using System.Globalization;
using Cybevia.Framework.TCP.TEF;
using Cybevia.Framework.TCP.TEF.Enums;

// InvariantCulture makes the dot the decimal point on any machine, so 10.50 gives 10.5 whatever
// the locale.
var valor = decimal.Parse(args.Length > 0 ? args[0] : "10.00", CultureInfo.InvariantCulture);
// Enum.Parse matches names case-sensitively and throws on a name that TefModalidadePagamento
// lacks.
var modalidade = args.Length > 1 ? Enum.Parse<TefModalidadePagamento>(args[1]) : TefModalidadePagamento.Cartao;

var tef = new TefTcpClient
{
    Host = "127.0.0.1",
    Modelo = TefModelo.PayGoWeb,
    EmpresaRazao = "Loja Exemplo Ltda",
    EmpresaCnpj = "12.345.678/0001-90",
    ExibicaoQRCode = TefTipoExibicaoQRCode.Aplicacao
};

tef.QuandoExibirMensagem += (s, e) => Console.WriteLine($"[{e.Terminal}] {e.Mensagem}");
tef.QuandoExibirQRCode += (s, e) => Console.WriteLine($"QR Code: {e.DadosQRCode}");
tef.QuandoPerguntarMenu += (s, e) =>
{
    Console.WriteLine(e.Titulo);
    for (var i = 0; i < e.Opcoes.Length; i++)
        Console.WriteLine($"  {i + 1} - {e.Opcoes[i]}");
    Console.Write("Opção: ");
    // Options are shown from 1 but an index from zero is stored. Typing 2 selects Opcoes[1], and
    // input that is not a number gives -1.
    e.ItemSelecionado = int.TryParse(Console.ReadLine(), out var n) ? n - 1 : -1;
};
tef.QuandoPerguntarCampo += (s, e) =>
{
    Console.Write($"{e.DefinicaoCampo.TituloPergunta} (vazio cancela): ");
    e.Resposta = Console.ReadLine();
    // An empty line marks the field cancelled and not validated. Any text is passed on as
    // validated.
    e.Cancelado = string.IsNullOrEmpty(e.Resposta);
    e.Validado = !e.Cancelado;
};
tef.QuandoEsperarOperacao += (s, e) =>
{
    Console.Write($"{e.Operacao}. Cancelar? (s/N): ");
    // Only s asks to cancel, in any case and with spaces trimmed. Any other answer keeps waiting.
    e.Cancelar = Console.ReadLine()?.Trim().ToLower() == "s";
};
tef.QuandoDetectarTransacaoPendente += (s, e) =>
{
    Console.Write($"{e.MsgErro} ({e.RespostaTEF}) Confirmar? (S/n): ");
    // Here the default is to confirm. Only n cancels, reported as ErroDiverso; any other answer
    // reports SucessoManual.
    e.Cancelado = Console.ReadLine()?.Trim().ToLower() == "n";
    e.StatusTransacao = e.Cancelado ? TefStatusTransacao.ErroDiverso : TefStatusTransacao.SucessoManual;
};
tef.QuandoFinalizarTransacao += (s, e) => Console.WriteLine($"Transação {e.Status}: {e.RespostaTEF}");
tef.QuandoFinalizarOperacao += (s, e) => Console.WriteLine($"Operação: {e.RespostaTEF}");

await tef.ConnectAsync();
await tef.Inicializar();

// The mode goes as its int value. Value holds the payment reply, and stays null if the call
// returns nothing.
var pagamento = (await tef.EfetuarPagamento("1", valor, (int)modalidade, parcelas: 1))?.Value;
Console.WriteLine($"Sucesso: {pagamento?.Sucesso}  NSU: {pagamento?.NSU}  Autorização: {pagamento?.CodigoAutorizacaoTransacao}");
Console.WriteLine(pagamento?.ImagemComprovante2aVia);
