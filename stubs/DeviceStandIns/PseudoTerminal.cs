// Stand-in plumbing: a pseudo-terminal of this machine (libc posix_openpt, grantpt, unlockpt, ptsname)
// linked at a path the caller gives, so the project's own serial code opens it with System.IO.Ports
// exactly as it opens a real port. A device stand-in derives from it and answers what it reads.
using System.Runtime.InteropServices;

namespace DeviceStandIns;

/// <summary>
/// A device played on the master side of a pseudo-terminal whose slave is linked at <see cref="PortPath"/>.
/// </summary>
public abstract class PseudoTerminal : IDisposable
{
    private const int O_RDWR = 2;
    private const int O_NOCTTY = 0x100;
    private const short POLLIN = 1;

    private readonly int _masterFd;
    private readonly int _slaveFd;
    private readonly Thread _thread;
    private readonly List<byte> _input = [];
    private volatile bool _running = true;

    public string PortPath { get; }

    protected PseudoTerminal(string portPath)
    {
        _masterFd = posix_openpt(O_RDWR | O_NOCTTY);
        if (_masterFd < 0 || grantpt(_masterFd) != 0 || unlockpt(_masterFd) != 0)
        {
            throw new IOException("Cannot open a pseudo-terminal.");
        }

        var slavePath = Marshal.PtrToStringAnsi(ptsname(_masterFd))!;
        // Kept open so that the master reads no end of file while the caller has the port closed.
        _slaveFd = open(slavePath, O_RDWR | O_NOCTTY);
        var termios = new byte[256];
        tcgetattr(_slaveFd, termios);
        cfmakeraw(termios);
        tcsetattr(_slaveFd, 0, termios);

        PortPath = portPath;
        File.Delete(portPath);
        File.CreateSymbolicLink(portPath, slavePath);

        _thread = new Thread(Run) { IsBackground = true, Name = GetType().Name };
        _thread.Start();
    }

    /// <summary>
    /// Takes what the caller has written so far, removes the first request from it, and returns its reply
    /// (empty while a request is still incomplete).
    /// </summary>
    protected abstract byte[] Answer(List<byte> input);

    /// <summary>
    /// Removes the first line ended by <paramref name="terminator"/> from <paramref name="input"/> and returns it
    /// without the terminator, or null while no whole line has arrived.
    /// </summary>
    protected static string? TakeLine(List<byte> input, byte terminator)
    {
        var end = input.IndexOf(terminator);
        if (end < 0)
        {
            return null;
        }

        var line = System.Text.Encoding.Latin1.GetString(input.GetRange(0, end).ToArray());
        input.RemoveRange(0, end + 1);
        return line;
    }

    private void Run()
    {
        var buffer = new byte[4096];
        var pollFd = new PollFd { Fd = _masterFd, Events = POLLIN };
        while (_running)
        {
            if (poll(ref pollFd, 1, 20) <= 0 || (pollFd.Revents & POLLIN) == 0)
            {
                continue;
            }

            var count = (int)read(_masterFd, buffer, buffer.Length);
            if (count <= 0)
            {
                continue;
            }

            lock (_input)
            {
                _input.AddRange(buffer.AsSpan(0, count));
                int left;
                do
                {
                    left = _input.Count;
                    Send(Answer(_input)); // one request at a time, while whole ones are waiting
                }
                while (_input.Count > 0 && _input.Count < left);
            }
        }
    }

    /// <summary>Writes to the caller; a device that streams calls it from its own thread.</summary>
    protected void Send(byte[] data)
    {
        lock (_thread)
        {
            if (data.Length > 0 && _running)
            {
                write(_masterFd, data, data.Length);
            }
        }
    }

    public void Dispose()
    {
        _running = false;
        _thread.Join();
        close(_slaveFd);
        close(_masterFd);
        File.Delete(PortPath);
        GC.SuppressFinalize(this);
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct PollFd
    {
        public int Fd;
        public short Events;
        public short Revents;
    }

    [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
    [DllImport("libc")] private static extern int grantpt(int fd);
    [DllImport("libc")] private static extern int unlockpt(int fd);
    [DllImport("libc")] private static extern IntPtr ptsname(int fd);
    [DllImport("libc")] private static extern int open(string path, int flags);
    [DllImport("libc")] private static extern int close(int fd);
    [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
    [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
    [DllImport("libc")] private static extern int tcsetattr(int fd, int actions, byte[] termios);
    [DllImport("libc")] private static extern int poll(ref PollFd fds, uint count, int timeout);
    [DllImport("libc")] private static extern nint read(int fd, byte[] buffer, nint count);
    [DllImport("libc")] private static extern nint write(int fd, byte[] buffer, nint count);
}
