using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[Serializable]
public class DevicesData {
	public List<Device> devices = new List<Device>();
}

/// <summary>
/// The device descriptions of Resources/devices.json, indexed as CommManager and Persister do
/// (0 DM-810, 1 DM-608, 2 D-6.1200, 3 D-4.800, 4 D-5.1300).
/// </summary>
public class JSONReader : MonoBehaviour {

	public List<Device> devices;

	private static JSONReader _instance;

	public static JSONReader instance {
		get { return _instance; }
	}

	void Awake() {
		if (_instance == null) {
			_instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else if (_instance != this) {
			Destroy(this);
		}

		Initialize();
	}

	/// <summary>
	/// Memory.init (Level2) needs the current device with 6 outputs, so DM-810 is set first.
	/// </summary>
	void Start() {
		Persister.instance.currentDevice = devices[StaticVars.cDM810];
		Persister.instance.InitInputRTAValues();
		Persister.instance.InitOutputRTAValues();
		Persister.instance.InitEQValues();

		SceneManager.LoadScene("Level1");
	}

	public void Initialize() {
		devices = readDevices();
	}

	/// <summary>
	/// A fresh copy of the device as the file holds it, unchanged by edits to devices.
	/// </summary>
	public Device readSpecificDevice(byte index) {
		return readDevices()[index];
	}

	static List<Device> readDevices() {
		TextAsset asset = Resources.Load<TextAsset>("devices");
		return JsonUtility.FromJson<DevicesData>(asset.text).devices;
	}
}
