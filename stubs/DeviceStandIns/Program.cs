// Starts device stand-ins from the command line: dotnet run --project stubs/DeviceStandIns -- <device> <path>
using DeviceStandIns;

var devices = new Dictionary<string, Func<string, IDisposable>>
{
    ["dongle"] = path => new CalbedorDongleStandIn(path),
};

if (args.Length != 2 || !devices.TryGetValue(args[0], out var create))
{
    Console.Error.WriteLine($"usage: DeviceStandIns <{string.Join("|", devices.Keys)}> <port path>");
    return 2;
}

using var device = create(args[1]);
Console.WriteLine($"{args[0]} stand-in on {args[1]}; Ctrl+C stops it.");
var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
stop.Wait();
return 0;
