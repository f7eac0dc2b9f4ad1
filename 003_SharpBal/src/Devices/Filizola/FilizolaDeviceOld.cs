/*
 * Decodes Filizola replies for the Device base, which waits for exactly 7 bytes before calling
 * InterpretarRespostaPeso. The decoder strips a leading STX and cuts at ETX or CR. It then maps I,
 * N and S to the status codes -1, -2 and -10, and otherwise parses the text and divides it by
 * 1000.
 */
using System;

namespace SharpBal.Devices.Filizola
{
    public class FilizolaDeviceOld : Device
    {
        public override int TamanhoResposta { get => base.TamanhoResposta; protected set => base.TamanhoResposta = value; }

        public FilizolaDeviceOld(Balanca parent)
            : base(parent)
        {            
            // Number of bytes Device.LerString waits for before reading the reply.
            this.TamanhoResposta = 7;
        }

        public override decimal InterpretarRespostaPeso(string resposta)
        {
            decimal retornarPeso;

            // Example: STX "01250" ETX, which is 7 bytes, is trimmed to "01250" and returns 1250 /
            // 1000 = 1.25.
            if (resposta[0] == Const.STX)
                resposta = resposta.Substring(1, resposta.Length - 1);

            if (resposta.IndexOf((char)Const.ETX) > 0)
                resposta = resposta.Substring(0, resposta.IndexOf((char)Const.ETX));
            else if (resposta.IndexOf((char)Const.CR) > 0)
                resposta = resposta.Substring(0, resposta.IndexOf((char)Const.CR));

            if (string.IsNullOrEmpty(resposta))
                return 0;
            
            switch (resposta.Trim()[0])
            {
                case ('I'):
                    {
                        //Peso instavel
                        return -1;
                    }

                case ('N'):
                    {
                        //Negativo
                        return -2;
                    }

                case ('S'):
                    {
                        //Excesso de carga
                        return -10;
                    }

                default:
                    {
                        // Text over 10 characters has only its first 6 parsed. A failed parse
                        // leaves retornarPeso at 0, so the result is 0.
                        if (resposta.Length > 10)
                            resposta = resposta.Substring(0, 6);

                        decimal.TryParse(resposta, out retornarPeso);
                        return retornarPeso / 1000M;
                    }
            }
        }
    }
}
