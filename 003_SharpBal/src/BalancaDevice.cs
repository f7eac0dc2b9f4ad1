/*
 * Drives a scale over its own SerialPort and publishes weights through events. Ativar opens the
 * port and subscribes OnDataReceived. Each incoming Chars event reads a reply with LerString,
 * decodes it with InterpretarRespostaPeso and passes it to OnReceberPeso, which stores
 * UltimoPesoLido and raises ReceberPeso. LerPeso sends ENQ, then waits on another thread until
 * that handler stores a nonzero weight or Timeout ms pass. Subclasses can replace SolicitarPeso,
 * InterpretarRespostaPeso or OnDataReceived to handle other protocols.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace SharpBal
{
    public class BalancaDevice
    {
        #region Delegates

        public delegate void OnReceberPesoEventHandler(object sender, decimal peso);

        public delegate void OnDataReceivedHandler(object sender, SerialDataReceivedEventArgs args);

        public delegate void OnLogHandler(string log);

        #endregion

        public event OnReceberPesoEventHandler ReceberPeso;
        public event OnDataReceivedHandler DataReceived;
        public event OnLogHandler OnLog;

        public bool Ativo { get; set; }
        public bool MonitorarBalanca { get; set; }
        private Timer _timerAuto = null;
        public decimal UltimoPesoLido { get; set; } = 0;
        public string UltimaResposta { get; set; }

        private bool processandoLeitura = false;

        /// <summary>
        /// Owned by this instance, and the Porta, Baudrate and other properties write straight to
        /// it. PortName cannot be changed while the port is open, so Porta must be set before
        /// Ativar.
        /// </summary>
        internal SerialPort _serial = new SerialPort();

        /// <summary>
        /// Divisor that InterpretarRespostaPeso applies to the parsed number: with 1000, "12345"
        /// gives 12.345. ToledoDevice sets it to 100.
        /// </summary>
        internal int decimais = 1000;

        public BalancaDevice()
        {
            // Until set, LerString and LerPeso wait 2000 ms, as Device.LerSerial does, instead of
            // the port's infinite default.
            this.Timeout = 2000;
        }
        public SerialPort GetSerialPort()
        {
            return _serial;
        }
        #region Propriedades
        /// <summary>
        /// Porta do Dispositivo: COM1, COM2, COM3, COM4...
        /// </summary>
        public string Porta
        {
            get { return _serial.PortName; }
            set { _serial.PortName = value; }
        }

        /// <summary>
        /// Baudrate
        /// </summary>
        public int Baudrate
        {
            get { return _serial.BaudRate; }
            set { _serial.BaudRate = value; }
        }

        /// <summary>
        /// Bits de dados que serão transmitidos na comunicação.
        /// </summary>
        public int DataBits
        {
            get { return _serial.DataBits; }
            set { _serial.DataBits = value; }
        }

        public StopBits StopBits
        {
            get { return _serial.StopBits; }
            set { _serial.StopBits = value; }
        }

        public Handshake Handshake
        {
            get { return _serial.Handshake; }
            set { _serial.Handshake = value; }
        }

        public Parity Parity
        {
            get { return _serial.Parity; }
            set { _serial.Parity = value; }
        }

        /// <summary>
        /// The getter reports only ReadTimeout. LerString and LerPeso use that value as their wait
        /// limit in ms.
        /// </summary>
        public int Timeout
        {
            get { return this._serial.ReadTimeout; }
            set
            {
                this._serial.ReadTimeout = value;
                this._serial.WriteTimeout = value;
            }
        }
        #endregion

        public void Desativar()
        {
            // Because of the Ativo check, repeated calls do nothing and a port this instance never
            // opened is not touched.
            if (this.Ativo)
            {
                this._serial.DtrEnable = false;
                this._serial.RtsEnable = false;

                // Removing a newly built delegate works because delegates with the same target and
                // method compare equal. This stops further handler calls before the buffers are
                // discarded.
                this._serial.DataReceived -= new SerialDataReceivedEventHandler(this.OnDataReceived);

                Thread.Sleep(200);

                if (this._serial.IsOpen)
                {
                    _serial.DiscardInBuffer();
                    _serial.DiscardOutBuffer();

                    this._serial.Close();
                }
                
                this.Ativo = false;
            }
        }

        public void Ativar()
        {
            if (!this.Ativo)
            {
                // If Open throws, for example when the port is missing or in use, the handler is
                // not attached and Ativo stays false.
                _serial.Open();
                this._serial.DataReceived += new SerialDataReceivedEventHandler(this.OnDataReceived);

                this.Ativo = true;
            }
        }

        /// <summary>
        /// Simula o botão para leitura do peso na balança, enviando o ENQ pela serial
        /// </summary>
        public virtual void SolicitarPeso()
        {
            this._serial.Write(new char[]
            {
                (char)Const.ENQ
            }, 0, 1);
        }

        /// <summary>
        /// Polls ReadExisting until the text read holds an ETX or CR, so a reply split across
        /// events is read whole, or until Timeout elapses, and returns empty on timeout.
        /// </summary>
        internal string LerString()
        {
            // The lambda captures resposta, and after Wait the method returns this outer variable.
            string resposta = string.Empty;

            var tokenSource = new CancellationTokenSource();

            var task = Task.Run(() =>
            {
                // ReadExisting returns whatever is buffered, possibly nothing, so this loop spins
                // until a terminator shows up. Cancellation is checked on each pass.
                while (resposta.IndexOf((char)Const.ETX) < 0 && resposta.IndexOf((char)Const.CR) < 0 && !tokenSource.Token.IsCancellationRequested)
                {
                    resposta += _serial.ReadExisting();
                }
                
                return resposta;
            }, tokenSource.Token);

            // Wait gives up after Timeout ms. With a timeout of -1 it waits until a terminator
            // arrives.
            if (task.Wait(this.Timeout, tokenSource.Token))
            {
                this.OnLog?.Invoke($"Leitura efetuada: {resposta}");
                
                return resposta;
            }
            else
            {
                this.OnLog?.Invoke("Leitura timeout");

                // Cancelling makes the still-running loop exit at its next check, so it stops
                // reading the port.
                tokenSource.Cancel();

                return string.Empty;
            }
        }

        /// <summary>
        /// Solicitar o peso atual da balança
        /// </summary>
        /// <returns>Em caso de erro retorna: [-1] Instável, [-2] Negativo, [-9] Timeout, [-10] Excesso</returns>
        public decimal LerPeso()
        {
            try
            {
                // 0 marks "no reply yet". The wait below ends only on a nonzero value, and that
                // includes the negative status codes.
                this.UltimoPesoLido = 0;

                this.SolicitarPeso();

                var tokenSource = new CancellationTokenSource();

                var task = Task.Run(() =>
                {
                    // Busy-waits on UltimoPesoLido, which OnReceberPeso sets from the port's
                    // DataReceived handler on another thread.
                    do
                    { }
                    while (this.UltimoPesoLido == 0 && !tokenSource.Token.IsCancellationRequested);
                    
                    return this.UltimoPesoLido;
                }, tokenSource.Token);

                if (task.Wait(this.Timeout, tokenSource.Token))
                {
                    return this.UltimoPesoLido;
                }
                else
                {
                    this.OnLog?.Invoke("Leitura timeout");

                    tokenSource.Cancel();

                    return -9;
                }
                
            }
            catch (Exception)
            {
                // Any exception is reported as -10, the same code as overload. For example,
                // SolicitarPeso throws when the port is closed.
                return -10;
            }
        }

        internal virtual decimal InterpretarRespostaPeso(string resposta)
        {
            this.OnLog?.Invoke($"IntepretarPeso: {resposta}");
            
            // A leading STX is dropped first. Then the text is cut at ETX, or at CR if there is no
            // ETX. So STX "012345" ETX ends as "012345", parses to 12345 and returns 12.345 with
            // decimais 1000.
            if (resposta[0] == Const.STX)
                resposta = resposta.Substring(1, resposta.Length -1);

            if(resposta.IndexOf((char)Const.ETX) > 0)
                resposta = resposta.Substring(0, resposta.IndexOf((char)Const.ETX));
            else if(resposta.IndexOf((char)Const.CR) > 0)
                resposta = resposta.Substring(0, resposta.IndexOf((char)Const.CR));
                
            if (string.IsNullOrEmpty(resposta))
                return 0;

            // The first non-space character picks a status: I, N and S map to -1, -2 and -10.
            // Anything else is read as a number.
            char c = resposta.Trim()[0];
            switch (c)
            {
                case 'I':
                    return -1M;
                case 'N':
                    return -2M;
                case 'S':
                    return -10M;
                default:
                    decimal peso = 0M;

                    // Text over 10 characters has only its first 6 parsed. If parsing fails, peso
                    // stays 0, so the result is 0.
                    if (resposta.Length > 10)
                        resposta = resposta.Substring(0, 6);
                    
                    Decimal.TryParse(resposta, out peso);
                    return peso / this.decimais;
            }
        }

        internal void OnReceberPeso(decimal peso)
        {
            // A nonzero value set here ends the wait in LerPeso.
            this.UltimoPesoLido = peso;

            this.ReceberPeso?.Invoke(this, peso);
        }

        internal virtual void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // The raw event is raised before any reading, for every event type.
            this.DataReceived?.Invoke(sender, e);

            if (e.EventType == SerialData.Chars)
            {
                if(!this.processandoLeitura)
                {
                    // LerString blocks this handler thread until a terminator arrives or Timeout
                    // passes. An empty result, meaning a timeout, publishes nothing.
                    string resposta = this.LerString();

                    if (!string.IsNullOrEmpty(resposta))
                        this.OnReceberPeso(this.InterpretarRespostaPeso(resposta));
                }
            }
        }
    }
}
