/*
 * Decodes Toledo frames by replacing BalancaDevice's data handler. Base Ativar subscribes
 * OnDataReceived, and virtual dispatch routes the events here. Each event appends the new bytes to
 * any saved fragment, then scans up to nine bytes from the first STX for digits. When exactly five
 * digits are found, it publishes a weight through OnReceberPeso.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;

namespace SharpBal.Devices.Toledo
{
    public class ToledoDevice : BalancaDevice 
    {
        /// <summary>
        /// Bytes of a frame whose end has not arrived yet, joined with the next event's bytes.
        /// </summary>
        private List<byte> _fragmento = new List<byte>();

        public ToledoDevice()
        {
            // Divisor used by the inherited InterpretarRespostaPeso.
            this.decimais = 100;
        }

        internal override void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                if (this._serial.IsOpen)
                {
                    int bytesToRead = _serial.BytesToRead;
                    byte[] bytes = new byte[bytesToRead];
                    _serial.Read(bytes, 0, bytesToRead);
                    _fragmento.AddRange(bytes);
                    bytes = _fragmento.ToArray();
                    bytesToRead = bytes.Length;
                    _fragmento.Clear();

                    // If there is no STX, the method returns and the bytes are dropped, since
                    // _fragmento was already cleared.
                    int stxIndex = Array.FindIndex(bytes, item => item == Const.STX);
                    List<byte> byteValidos = new List<byte>();
                    
                    if (stxIndex > -1)
                    {
                        // Checks positions STX+0 to STX+8. A '.' (46) or STX is skipped, digits
                        // '0' to '9' are kept, ETX or CR ends the frame, and other bytes are
                        // ignored.
                        for (var i = 0; i <= 8; i++)
                        {
                            int index = stxIndex + i;
                            
                            if (bytesToRead <= index)
                            {
                                // The frame goes on past what has arrived: kept for the next event.
                                _fragmento.AddRange(bytes);
                                break;
                            }

                            if (bytes[index] == 46 || bytes[index] == Const.STX)
                                continue;

                            if (bytes[index] >= 48 && bytes[index] <= 57)
                                byteValidos.Add(bytes[stxIndex + i]);
                            else if (bytes[index] == Const.ETX || bytes[index] == Const.CR)
                                break;
                        }
                    }
                    else
                        return;

                    // Example: STX "12.345" CR yields 12345 / 1000 = 12.345. If fewer than five
                    // digits are found and no fragment was saved, the frame is discarded.
                    if (byteValidos.Count == 5)
                    {
                        decimal result = decimal.Parse(Encoding.ASCII.GetString(byteValidos.ToArray())) / 1000;
                        _fragmento.Clear();
                        OnReceberPeso(result);

                        // Input left after a weight is read is dropped, so the next event starts
                        // on a fresh frame.
                        if (_serial.ReadBufferSize > 0)
                            _serial.ReadExisting();
                    }
                }
            }
            catch (Exception)
            { 
            
            }
        }
    }
}
