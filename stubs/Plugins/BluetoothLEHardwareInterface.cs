// Stand-in for the BLE plugin's BluetoothLEHardwareInterface: the members Level1Script calls.
// The peripherals in range come from BLE_PERIPHERALS ("AA:01=DM-810;AA:02=DM-608", address=name);
// without it the machine has no BLE radio and initialisation fails.
using System;

public static class BluetoothLEHardwareInterface
{
    public static void Initialize(bool asCentral, bool asPeripheral, Action action, Action<string> errorAction)
    {
        if (Environment.GetEnvironmentVariable("BLE_PERIPHERALS") == null)
            errorAction("Bluetooth LE not available: no BLE radio");
        else
            action();
    }

    // Reports every peripheral in range (the service filter is not applied).
    public static void ScanForPeripheralsWithServices(string[] serviceUUIDs, Action<string, string> action)
    {
        foreach (string peripheral in Environment.GetEnvironmentVariable("BLE_PERIPHERALS").Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = peripheral.Split('=', 2);
            action(parts[0], parts[1]);
        }
    }
}
