// Stand-in for the PriroTia app: listens on loopback, sends one effect request for each line
// typed ("<effect id> [viewer name]"), and prints every message the mod sends back.
using System.Net;
using System.Net.Sockets;
using ConnectorLib.JSON;
using Newtonsoft.Json;

var listener = new TcpListener(IPAddress.Loopback, PriroTia.NetworkClient.PORT);
listener.Start();
Console.WriteLine($"PriroTia app stand-in listening on {listener.LocalEndpoint}. Type: <effect id> [viewer name]");

object gate = new object();
StreamWriter mod = null;
_ = Task.Run(async () =>
{
    while (true)
    {
        TcpClient tcp = await listener.AcceptTcpClientAsync();
        Console.WriteLine($"Mod connected from {tcp.Client.RemoteEndPoint}");
        lock (gate) mod = new StreamWriter(tcp.GetStream()) { AutoFlush = true };
        _ = Task.Run(() =>
        {
            try
            {
                using var reader = new StreamReader(tcp.GetStream());
                string message;
                while ((message = reader.ReadLine()) != null) Console.WriteLine("<- " + message);
            }
            catch (IOException) { }
            Console.WriteLine("Mod disconnected.");
        });
    }
});

uint nextId = 1;
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (parts.Length == 0) continue;
    var request = new EffectRequest { id = nextId++, code = parts[0], viewer = parts.Length > 1 ? parts[1] : null };
    lock (gate)
    {
        if (mod == null) { Console.WriteLine("No mod connected yet."); continue; }
        try { mod.WriteLine(JsonConvert.SerializeObject(request)); Console.WriteLine($"-> #{request.id} {request.code}"); }
        catch (IOException) { Console.WriteLine("The mod's connection is gone."); }
    }
}
