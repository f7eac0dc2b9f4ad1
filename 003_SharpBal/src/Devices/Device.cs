/*
 * Base for model-specific scale protocols that read replies by polling the port shared with a
 * Balanca. LerPeso resets the timeout flag, sends ENQ, waits 200 ms and calls LerSerial. LerSerial
 * uses LerString to collect TamanhoResposta bytes, or any bytes when that is 0, and then lets the
 * subclass decode them through InterpretarRespostaPeso. The results land in UltimaResposta and
 * UltimoPesoLido.
 */
using System.IO.Ports;
using System.Threading;
using System.Timers;

namespace SharpBal.Devices
{
    public abstract partial class Device
    {
        public string UltimaResposta { get; set; }
        public decimal UltimoPesoLido { get; set; }
        public virtual int TamanhoResposta { get; protected set; }

        private Balanca _parent;
        private SerialPort _serial;
        
        /// <summary>
        /// Set by the timer's Elapsed handler on a thread-pool thread and polled by LerString's
        /// loop. Once true it stays true until LerPeso resets it.
        /// </summary>
        private bool _timeout = false;
        private System.Timers.Timer timeoutPeso;

        public Device(Balanca parent)
        {
            this._parent = parent;
            this._serial = parent.SerialPort;
        }

        public virtual string LerString(int timeout, int dataCount)
        {
            // A new timer is created on every call and disposed once the wait ends, so it can't
            // fire during a later read. _timeout must be reset by the caller, as LerPeso does.
            this.timeoutPeso = new System.Timers.Timer(timeout);
            this.timeoutPeso.Elapsed += (object sender, ElapsedEventArgs e) => 
            {
                _timeout = true;
                timeoutPeso.Enabled = false;
            };

            this.timeoutPeso.Start();

            // Spins until exactly dataCount bytes are buffered, or until any byte arrives when
            // dataCount is 0 or less. For example, Filizola's 7 waits for 7 bytes.
            do
            {
                if (this._timeout == true)
                    break;
            }
            while (dataCount > 0 ? this._serial.BytesToRead != dataCount : this._serial.BytesToRead == 0);

            this.timeoutPeso.Dispose();

            // Whatever is buffered is returned, even after a timeout, so a reply that is still
            // arriving can come back partial.
            if (this._serial.BytesToRead > 0)
            {
                char[] buffer = new char[this._serial.BytesToRead];
                this._serial.Read(buffer, 0, buffer.Length);
                return new string(buffer);
            }

            return string.Empty;
        }

        public abstract decimal InterpretarRespostaPeso(string resposta);

        public virtual void LerSerial(int timeout = 2000)
        {
            string result = this.LerString(timeout, this.TamanhoResposta);
            if (!string.IsNullOrEmpty(result))
            {
                this.UltimaResposta = result;
                this.UltimoPesoLido = this.InterpretarRespostaPeso(result);
            }
            else
            {
                // An empty read clears both values, so UltimoPesoLido 0 here means no reply.
                this.UltimaResposta = null;
                this.UltimoPesoLido = 0;
            }
        }

        public virtual void SolicitarPeso()
        {
            this._serial.Write(new char[]
            {
                (char)Const.ENQ
            }, 0, 1);
        }

        public virtual decimal LerPeso(int timeout)
        {
            this._timeout = false;
            
            this.SolicitarPeso();

            Thread.Sleep(200);

            this.LerSerial(2000);
            return this.UltimoPesoLido;
        }
    }
}
