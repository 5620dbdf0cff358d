// Stand-in for Windows' power status, which Mono's WinForms does not implement: runs a program in
// this process with SystemInformation.PowerStatus answering the ChargeStatus of the battery file
// that STUB_BATTERY names (128, no battery, when the file or the key is missing).
// Usage: mono PowerHost.exe <program.exe> [args...]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using HarmonyLib;

namespace PowerHost
{
    class PowerHost
    {
        static int Main(string[] args)
        {
            new Harmony("PowerHost").Patch(AccessTools.PropertyGetter(typeof(SystemInformation), "PowerStatus"),
                new HarmonyMethod(typeof(PowerHost), "PowerStatusPrefix"));
            return AppDomain.CurrentDomain.ExecuteAssembly(args[0], args.Skip(1).ToArray());
        }

        static bool PowerStatusPrefix(ref PowerStatus __result)
        {
            string path = Environment.GetEnvironmentVariable("STUB_BATTERY");
            string chargeStatus = path == null || !File.Exists(path) ? null : File.ReadAllLines(path)
                .Select(line => line.Split('#')[0].Trim())
                .Where(line => line.StartsWith("ChargeStatus=", StringComparison.OrdinalIgnoreCase))
                .Select(line => line.Substring("ChargeStatus=".Length).Trim())
                .LastOrDefault();
            ConstructorInfo constructor = typeof(PowerStatus).GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic)[0];
            __result = (PowerStatus)constructor.Invoke(new object[] { (BatteryChargeStatus)Convert.ToInt32(chargeStatus ?? "128"), -1, 1f, -1, PowerLineStatus.Unknown });
            return false;
        }
    }
}
