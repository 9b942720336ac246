// Starts the stand-ins: dotnet run --project stubs/Servers -- --port 5080 --printer-port 9100 --data <folder>
using FacebookLivePrinter.Servers;

string Arg(string name, string macDinh) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault() ?? macDinh;
var data = Arg("--data", Path.Combine(Path.GetTempPath(), "fblp-servers"));
await using var servers = await StandIns.StartAsync(int.Parse(Arg("--port", "5080")), int.Parse(Arg("--printer-port", "9100")), data);
Console.WriteLine($"stand-ins on {servers.BaseUrl}, printer on 127.0.0.1:{servers.PrinterPort}, data in {data}");
foreach (var (khoa, giaTri) in servers.Settings) Console.WriteLine($"  {khoa} = {giaTri}");
await Task.Delay(Timeout.Infinite);
