// Starts device stand-ins from the command line: dotnet run --project stubs/DeviceStandIns -- <device> <path>
using DeviceStandIns;

var devices = new Dictionary<string, Func<string, IDisposable>>
{
    ["dongle"] = path => new CalbedorDongleStandIn(path)
    {
        Bus = { new PS200StandIn(0x28, 200001), new PS145StandIn(0x29, "PS145-0001", 0x1234567), new CalbedorBoardStandIn(0x20), new RheoLinkValveStandIn(0x30, 6) },
    },
    ["additel"] = path => new AdditelStandIn(path),
    ["valve"] = path => new RheoLinkUartStandIn(path, new RheoLinkValveStandIn(0x20, 6)),
    ["dgu"] = path => new DGUDegasserStandIn(path),
    ["board"] = path => new CalbedorUartStandIn(path)
    {
        Boards = { new CalbedorBoardStandIn(0x20), new AtomStandIn(0x09, false), new AtomStandIn(0x0A, true) },
    },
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
