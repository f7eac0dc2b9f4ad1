/*
 * Validation rules valued 0 to 12; an unset TefDefinicaoCampo.ValidacaoDado holds Nenhuma.
 */
namespace Cybevia.Framework.TCP.TEF.Enums;

public enum TefValidacaoDado
{
    Nenhuma,
    NaoVazio,
    DigMod10,
    CPF,
    CNPJ,
    CPFCNPJ,
    MesAno,
    DiaMesAno,
    DuplaDigitacao,
    SenhaGerente,
    SenhaLojista,
    SenhaTecnica,
    QuantidadeParcelas
}
