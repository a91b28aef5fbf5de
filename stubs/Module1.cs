// Stand-in for the WMIO board firmware (the native Module1 functions behind wmio2wrapper). Its
// registers and sensor inputs are Key=Value lines in $WMIO_STATE (default wmio.state in the current
// folder), read and written back on each call; a getter whose key is absent returns false.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

/// <summary>
/// The firmware's native object; the stand-in keeps no state in it.
/// </summary>
public struct WMIONativeObject
{
}

public static unsafe class Module1
{
    private static readonly object _lock = new object();

    private static string StatePath
    {
        get
        {
            string path = Environment.GetEnvironmentVariable("WMIO_STATE");
            return string.IsNullOrEmpty(path) ? "wmio.state" : path;
        }
    }

    /// <summary>
    /// Reads the state, lets change alter it and writes it back when anything was changed.
    /// </summary>
    private static T Access<T>(Func<Dictionary<string, string>, T> change)
    {
        lock (_lock)
        {
            var state = File.Exists(StatePath)
                ? File.ReadAllLines(StatePath).Where(l => l.Contains('=')).ToDictionary(l => l.Substring(0, l.IndexOf('=')).Trim(), l => l.Substring(l.IndexOf('=') + 1).Trim())
                : new Dictionary<string, string>();
            string before = string.Join("\n", state.Select(kv => kv.Key + "=" + kv.Value));
            T result = change(state);
            string after = string.Join("\n", state.Select(kv => kv.Key + "=" + kv.Value));
            if (after != before)
                File.WriteAllText(StatePath, after + "\n");
            return result;
        }
    }

    private static bool Set(string key, string value)
    {
        return Access(s => { s[key] = value; return true; });
    }

    private static bool Get(string key, out string value)
    {
        string v = null;
        bool found = Access(s => s.TryGetValue(key, out v));
        value = v;
        return found;
    }

    private static bool GetInt(string key, out int value, NumberStyles style = NumberStyles.Integer)
    {
        value = 0;
        return Get(key, out var s) && int.TryParse(s, style, CultureInfo.InvariantCulture, out value);
    }

    public static void* @new(ulong size)
    {
        return NativeMemory.AllocZeroed((nuint)size);
    }

    public static void delete(void* p)
    {
        NativeMemory.Free(p);
    }

    public static bool ModeOpen(uint mode) { return Set("Mode", mode.ToString()); }
    public static bool ModeClose() { return Set("Mode", "Closed"); }
    public static bool SetDevice(sbyte flags) { return Set("Device1", ((byte)flags).ToString("X2")); }
    public static bool SetDevice2(sbyte flags) { return Set("Device2", ((byte)flags).ToString("X2")); }
    public static bool SetCPUPL1(sbyte value) { return Set("CPUPL1", value.ToString()); }
    public static bool SetLightSensorOnOff(uint value) { return Set("LightSensor", value.ToString()); }
    public static bool SetFlashOn() { return Set("Flash", "On"); }
    public static bool SetFlashOff() { return Set("Flash", "Off"); }
    public static bool SetTouchMode(sbyte value) { return Set("TouchMode", value.ToString()); }
    public static bool SetMouseMultiTouchMode(sbyte value) { return Set("MouseMode", value.ToString()); }

    /// <summary>
    /// 0x5C locks (0x01) or unlocks (0x02) the function button, 0x5A locks (0x01) or unlocks
    /// (0x00) the menu button, and 0x51 swaps the active battery.
    /// </summary>
    public static bool WinIO_WriteCommand(byte command, byte value)
    {
        switch (command)
        {
            case 0x5C:
                return Set("FunctionButton", value == 0x02 ? "Unlocked" : "Locked");
            case 0x5A:
                return Set("MenuButton", value == 0x00 ? "Unlocked" : "Locked");
            case 0x51:
                return Access(s => { s["BatteryLocation"] = s.TryGetValue("BatteryLocation", out var l) && l == "2" ? "1" : "2"; return true; });
            default:
                return Set("Command" + command.ToString("X2"), value.ToString("X2"));
        }
    }

    public static bool GetDevice(out byte flags)
    {
        bool ok = GetInt("Device1", out int v, NumberStyles.HexNumber);
        flags = (byte)v;
        return ok;
    }

    public static bool GetDevice2(out byte flags)
    {
        bool ok = GetInt("Device2", out int v, NumberStyles.HexNumber);
        flags = (byte)v;
        return ok;
    }

    public static bool GetTocuhModelVersion(out string model, out string version)
    {
        bool hasVersion = Get("TouchVersion", out version);
        return Get("TouchModel", out model) & hasVersion;
    }

    public static bool GetTouchMode(out sbyte value)
    {
        bool ok = GetInt("TouchMode", out int v);
        value = (sbyte)v;
        return ok;
    }

    public static bool GetMouseMultiTouchMode(out sbyte value)
    {
        bool ok = GetInt("MouseMode", out int v);
        value = (sbyte)v;
        return ok;
    }

    public static bool GetBatteryStatus(out int value) { return GetInt("BatteryLocation", out value); }
    public static bool GetACStatus(out int value) { return GetInt("ACStatus", out value); }
    public static bool GetBattery1Percentage(out int value) { return GetInt("Battery1", out value); }
    public static bool GetBattery2Percentage(out int value) { return GetInt("Battery2", out value); }

    /// <summary>
    /// The acceleration in g as "x y z".
    /// </summary>
    public static bool GetAccelerometer(out double[] acceleration)
    {
        acceleration = new double[3];
        if (!Get("Accelerometer", out var s))
            return false;
        var parts = s.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < 3 && i < parts.Length; i++)
            acceleration[i] = double.Parse(parts[i], CultureInfo.InvariantCulture);
        return true;
    }

    public static string GetECVersion()
    {
        Get("ECVersion", out var version);
        return version;
    }
}
