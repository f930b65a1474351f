/*
 * Range search: probes every address in an IPv4 range on each configured port with a TCP connect.
 * It raises CameraFound for open ports, ProgressChanged as probes finish, and SearchCompleted at
 * the end. All probes run concurrently on the thread pool, so the events arrive off the UI thread.
 * Starting a search cancels the previous one through a fresh token.
 */
namespace IpCameraSearcher.RangeSearcher;

public class Factory
{
    public static readonly Factory Instance = new Factory();

    /// <summary>
    /// Without ports, 80 and 8080 are probed.
    /// </summary>
    public IPCameraSearcher CreateIPCameraSearcher(IEnumerable<int> ports) => new IPCameraSearcher(ports ?? new[] { 80, 8080 });
}

public class IPCameraSearcher
{
    private readonly IEnumerable<int> _ports;
    private CancellationTokenSource _cancellation = new CancellationTokenSource();

    public IPCameraSearcher(IEnumerable<int> ports)
    {
        _ports = ports;
    }

    public event EventHandler<IPEndPoint> CameraFound;

    public event EventHandler<int> ProgressChanged;

    public event EventHandler SearchCompleted;

    public static uint ToUInt32(IPAddress address) => (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(address.GetAddressBytes(), 0));

    public void StartSearch(IPAddress start, IPAddress end)
    {
        StopSearch();
        CancellationToken cancellation = (_cancellation = new CancellationTokenSource()).Token;
        int first = (int)ToUInt32(start), done = 0;
        // One endpoint per address and port: a .1 to .254 range with two ports gives 508
        // endpoints. The range must not be reversed; the range dialog enables searching only when
        // start is not above end.
        List<IPEndPoint> endPoints = (from offset in Enumerable.Range(0, (int)(ToUInt32(end) - first + 1))
                                      from port in _ports
                                      select new IPEndPoint(new IPAddress(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(first + offset))), port)).ToList();
        // Because the token is passed to ContinueWith, a stopped search never raises
        // SearchCompleted.
        Task.Run(() => Task.WhenAll(endPoints.Select(async endPoint =>
        {
            bool isOpen = await IsOpenAsync(endPoint);
            // Probes of a stopped search finish silently and leave progress alone.
            if (cancellation.IsCancellationRequested)
            {
                return;
            }

            if (isOpen)
            {
                CameraFound?.Invoke(this, endPoint);
            }

            // Interlocked keeps the count exact across concurrent probes; with 4 endpoints,
            // progress goes 25, 50, 75, 100.
            ProgressChanged?.Invoke(this, Interlocked.Increment(ref done) * 100 / endPoints.Count);
        }))).ContinueWith(task => SearchCompleted?.Invoke(this, EventArgs.Empty), cancellation);
    }

    public void StopSearch() => _cancellation.Cancel();

    private static async Task<bool> IsOpenAsync(IPEndPoint endPoint)
    {
        using (var tcpClient = new TcpClient())
        {
            Task connect = tcpClient.ConnectAsync(endPoint.Address, endPoint.Port);
            // A port counts as open only if the connect succeeds within one second; slower or
            // failed connects count as closed.
            return await Task.WhenAny(connect, Task.Delay(1000)) == connect && connect.Status == TaskStatus.RanToCompletion;
        }
    }
}
