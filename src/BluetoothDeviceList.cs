using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Names of the peripherals that the last BLE scan found (FoundDeviceListScript.DeviceAddressList),
/// one Text per device under the container, rebuilt whenever a new scan's list or its count changes.
/// </summary>
public class BluetoothDeviceList : MonoBehaviour
{
    public Text deviceNamePref;
    public Transform container;

    private int _shownCount = 0;
    private List<DeviceObject> _shownList;

    void Update() {
        var devices = FoundDeviceListScript.DeviceAddressList;
        // The list stays null until a scan has started.
        if (devices == null || (devices == _shownList && devices.Count == _shownCount)) {
            return;
        }

        container.DestroyAllChildren();
        foreach (DeviceObject device in devices) {
            Text deviceName = Instantiate(deviceNamePref, container);
            deviceName.text = device.Name;
        }
        _shownCount = devices.Count;
        _shownList = devices;
    }
}
