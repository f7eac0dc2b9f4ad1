/*
 * Wraps one SerialPort and a model-specific Device behind a simple scale API. Setting Modelo
 * creates the Device, and the Device takes this same SerialPort object, so port settings and
 * Ativar/Desativar made here apply to the port the device reads. LerPeso hands the work to the
 * device along with the stored timeout, and UltimaResposta and UltimoPesoLido read the device's
 * last results.
 */
using SharpBal.Devices;
using SharpBal.Devices.Filizola;
using System.IO.Ports;

namespace SharpBal
{
    public class Balanca
    {
        #region Propriedades

        private Device _device;
        private ModeloEnum _modelo;
        private int _timeout;

        public ModeloEnum Modelo
        {
            get { return _modelo; }
            set
            {
                // Only balFilizola is handled. Any other value throws before _modelo changes,
                // which leaves the previous device in place.
                if (value == ModeloEnum.balFilizola)
                {
                    _device = new FilizolaDeviceOld(this);
                }
                else
                {
                    throw new System.Exception("Modelo desconhecido.");
                }

                _modelo = value;
            }
        }

        internal SerialPort SerialPort = new SerialPort();

        public string Port { get { return SerialPort.PortName; } set { SerialPort.PortName = value; } }
        public int Baudrate { get { return SerialPort.BaudRate; } set { SerialPort.BaudRate = value; } }
        public Parity Parity { get { return SerialPort.Parity; } set { SerialPort.Parity = value; } }
        public StopBits StopBits { get { return SerialPort.StopBits; } set { SerialPort.StopBits = value; } }
        /// <summary>
        /// _timeout is stored apart from the port timeouts and is the value LerPeso passes on. It
        /// stays 0 until this setter runs.
        /// </summary>
        public int Timeout { get { return _timeout; } set { SerialPort.ReadTimeout = value; SerialPort.WriteTimeout = value; _timeout = value; } }
        public string UltimaResposta { get { return _device.UltimaResposta; } }

        public decimal UltimoPesoLido { get { return _device.UltimoPesoLido; } }

        #endregion

        public Balanca()
        {
        }

        public void Ativar()
        {
            SerialPort.Open();
        }

        public void Desativar()
        {
            SerialPort.Close();
        }

        public decimal LerPeso()
        {
            // Modelo must be set first. _device is only created by its setter, so before that this
            // line throws NullReferenceException.
            return _device.LerPeso(_timeout);
        }
    }
}
