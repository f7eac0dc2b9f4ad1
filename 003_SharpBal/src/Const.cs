namespace SharpBal
{
    public static class Const
    {
        /// <summary>
        /// Simular o botão Peso
        /// </summary>
        public const int ENQ = 0x05;

        /// <summary>
        /// Delimitador de início de string
        /// </summary>
        public const int STX = 0x02;

        /// <summary>
        /// Delimitador de fim de string
        /// </summary>
        public const int ETX = 0x03;

        /// <summary>
        /// Delimitador de fim de string
        /// </summary>
        public const int CR = 0x0D;

    }
}
