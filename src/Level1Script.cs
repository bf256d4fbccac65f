/*
 * Starts a Bluetooth LE scan that fills the shared found-device list, and loads the Level2 scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Level1Script : MonoBehaviour {

	public void OnScanClick()
	{
		BluetoothLEHardwareInterface.Initialize (true, false, () => {
			// A new list is created each time initialization succeeds, so entries from an earlier
			// scan are dropped.
			FoundDeviceListScript.DeviceAddressList = new List<DeviceObject> ();
			// A null service filter is passed; each reported peripheral is appended with no
			// duplicate check.
			BluetoothLEHardwareInterface.ScanForPeripheralsWithServices (null, (address, name) => {
				FoundDeviceListScript.DeviceAddressList.Add (new DeviceObject (address,name));
			});
		}, (error) => {
			Debug.Log ("BLE Error: " + error);
		});
	}

	public void OnStartLevel2()
	{
		SceneManager.LoadScene("Level2");
    }
}
