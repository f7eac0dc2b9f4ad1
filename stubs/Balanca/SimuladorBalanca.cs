// Stand-in for a serial scale, which can't be had here: it opens a pseudo-terminal through libc,
// links its device at the path given, keeps that side open, and answers every ENQ (0x05) with
// STX + the reading + ETX in one write. An empty reading answers nothing (a scale that does not
// reply). A pseudo-terminal has no modem lines, so DtrEnable/RtsEnable can't be set on it.
using System.Runtime.InteropServices;
using System.Text;

namespace Cybevia.Stubs;

public class SimuladorBalanca : IDisposable
{
    private const int O_RDWR = 2;
    private const int O_NOCTTY = 0x100;
    private const byte ENQ = 0x05;

    private readonly int _mestre;
    private readonly int _escravo;
    private readonly string _caminho;

    /// <summary>
    /// What lies on the plate: five characters such as 01500 (1.5 kg), IIIII, NNNNN or SSSSS.
    /// </summary>
    public string Leitura { get; set; }

    public SimuladorBalanca(string caminho, string leitura = "")
    {
        _mestre = posix_openpt(O_RDWR | O_NOCTTY);
        if (_mestre < 0 || grantpt(_mestre) != 0 || unlockpt(_mestre) != 0)
            throw new IOException($"Pseudo-terminal não aberto (errno {Marshal.GetLastPInvokeError()}).");
        var dispositivo = Marshal.PtrToStringAnsi(ptsname(_mestre))!;
        _escravo = open(dispositivo, O_RDWR | O_NOCTTY);
        _caminho = caminho;
        File.Delete(caminho);
        File.CreateSymbolicLink(caminho, dispositivo);
        Leitura = leitura;
        new Thread(Atender) { IsBackground = true }.Start();
    }

    private void Atender()
    {
        var buffer = new byte[64];
        int lidos;
        // read ends with an error once every slave descriptor, ours included, is closed.
        while ((lidos = read(_mestre, buffer, buffer.Length)) > 0)
        {
            var leitura = Leitura;
            if (leitura.Length > 0 && Array.IndexOf(buffer, ENQ, 0, lidos) >= 0)
            {
                var resposta = Encoding.ASCII.GetBytes($"\u0002{leitura}\u0003");
                write(_mestre, resposta, resposta.Length);
            }
        }
        close(_mestre);
    }

    public void Dispose()
    {
        File.Delete(_caminho);
        close(_escravo);
    }

    [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
    [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
    [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
    [DllImport("libc")] private static extern IntPtr ptsname(int fd);
    [DllImport("libc", SetLastError = true)] private static extern int open(string caminho, int flags);
    [DllImport("libc", SetLastError = true)] private static extern int read(int fd, byte[] buffer, int tamanho);
    [DllImport("libc", SetLastError = true)] private static extern int write(int fd, byte[] buffer, int tamanho);
    [DllImport("libc")] private static extern int close(int fd);
}
