/*
 * Lists the kinds of data a PIN pad request can name, each with an explicit value; the values run
 * from 0 to 52 with no gaps or repeats.
 */
namespace Cybevia.Framework.TCP.TEF.Enums;

public enum TefDadoPinPad
{
    /// <summary>
    /// Explicit values keep each number fixed even if members are reordered, so a new member has to
    /// take 53.
    /// </summary>
    DDD = 0,
    RedDDD = 1,
    Fone = 2,
    RedFone = 3,
    DDDeFone = 4,
    RedDDDeFone = 5,
    CPF = 6,
    RedCPF = 7,
    RG = 8,
    RedRG = 9,
    QuatroUltDigitos = 10,
    CodSeguranca = 11,
    CNPJ = 12,
    RedCNPJ = 13,
    DataDDMMAAAA = 14,
    DataDDMMAA = 15,
    DataDDMM = 16,
    DiaDD = 17,
    MesMM = 18,
    AnoAA = 19,
    AnoAAAA = 20,
    DataNascimentoDDMMAAAA = 21,
    DataNascimentoDDMMAA = 22,
    DataNascimentoDDMM = 23,
    DiaNascimentoDD = 24,
    MesNascimentoMM = 25,
    AnoNascimentoAA = 26,
    AnoNascimentoAAAA = 27,
    Identificacao = 28,
    CodFidelidade = 29,
    NumeroMesa = 30,
    QtdPessoas = 31,
    Quantidade = 32,
    NumeroBomba = 33,
    NumeroVaga = 34,
    NumeroGuiche = 35,
    CodVendedor = 36,
    CodGarcom = 37,
    NotaAtendimento = 38,
    NumeroNotaFiscal = 39,
    NumeroComanda = 40,
    PlacaVeiculo = 41,
    Quilometragem = 42,
    QuilometragemInicial = 43,
    QuilometragemFinal = 44,
    Porcentagem = 45,
    PesquisaSatisfacao0_10 = 46,
    AvalieAtendimento0_10 = 47,
    Token = 48,
    NumeroCartao = 49,
    NumeroParcelas = 50,
    CodigoPlano = 51,
    /// <summary>
    /// Highest defined value; casting an int outside 0 to 52 still compiles and gives a value with
    /// no name.
    /// </summary>
    CodigoProduto = 52
}
