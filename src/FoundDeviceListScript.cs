/*
 * Keeps its game object alive across scene loads and holds a static device list that all code
 * shares.
 */
using System.Collections.Generic;
using UnityEngine;

public class FoundDeviceListScript : MonoBehaviour {
	public static List<DeviceObject> DeviceAddressList;

	// Use this for initialization
	void Start () {
		DontDestroyOnLoad(gameObject);
	}
}
