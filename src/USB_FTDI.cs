using UnityEngine;
using System;
using System.Collections.Generic;
using FTD2XX_NET;

/// <summary>
/// The USB link with the hardware through the FTDI driver. A frame on the wire is a length byte then that many bytes; a
/// length of 255 means the message goes on in the next frame. What arrives from the hardware is the command byte, its
/// payload and one closing byte, handed as it is to CommManager.processCmd.
/// </summary>
public class USB_FTDI : MonoBehaviour {

    private static USB_FTDI _instance = null;
    FTDI _ftdi = new FTDI();
    List<byte> _rxBuffer = new List<byte>();
    List<byte> _rxMessage = new List<byte>();

    public static USB_FTDI instance
    {
        get
        {
            return _instance;
        }
    }

    void Awake () {
        //Check if instance already exists
        if (_instance == null)
        {
            //if not, set instance to this
            _instance = this;
            //Sets this to not be destroyed when reloading scene
            DontDestroyOnLoad(gameObject);
        }
        //If instance already exists and it's not this:
        else if (_instance != this)
        {
            //Then destroy this. This enforces our singleton pattern, meaning there can only ever be one instance of this class.
            Destroy(this);
        }
    }

    void Update () {
        if (CommManager.mustReconnectHardware)
        {
            uint devicesCount = 0;
            _ftdi.GetNumberOfDevices(ref devicesCount);
            if (devicesCount > 0 && _ftdi.OpenByIndex(0) == FTDI.FT_STATUS.FT_OK)
            {
                Debug.Log("USB hardware found!");
                _rxBuffer.Clear();
                _rxMessage.Clear();
                CommManager.currentState = CommManager.States.WaitingForHWAlive;
                CommManager.mustReconnectHardware = false;
            }
        }

        if (!_ftdi.IsOpen)
        {
            return;
        }
        uint rxLength = 0;
        _ftdi.GetRxBytesAvailable(ref rxLength);
        if (rxLength > 0)
        {
            byte[] rxData = new byte[rxLength];
            uint readLength = 0;
            _ftdi.Read(rxData, rxLength, ref readLength);
            for (int idx = 0; idx < readLength; idx++)
            {
                _rxBuffer.Add(rxData[idx]);
            }
        }
        while (_rxBuffer.Count > 0 && _rxBuffer.Count > _rxBuffer[0])
        {
            int length = _rxBuffer[0];
            _rxMessage.AddRange(_rxBuffer.GetRange(1, length));
            _rxBuffer.RemoveRange(0, length + 1);
            if (length < 255)
            {
                List<byte> message = new List<byte>(_rxMessage);
                _rxMessage.Clear();
                CommManager.processCmd(message.Count, message);
            }
        }
    }

    public void sendDataToHardware(byte[] data)
    {
        List<byte> frames = new List<byte>();
        int idx = 0;
        int length;
        do
        {
            length = Math.Min(255, data.Length - idx);
            frames.Add((byte)length);
            frames.AddRange(new ArraySegment<byte>(data, idx, length));
            idx += length;
        } while (length == 255);
        uint writtenLength = 0;
        _ftdi.Write(frames.ToArray(), frames.Count, ref writtenLength);
    }

    public void closeHWConnection()
    {
        _ftdi.Close();
    }

    public void reconnectHardware(bool mustReconnect)
    {
        CommManager.mustReconnectHardware = mustReconnect;
    }

    public bool isConnected()
    {
        return _ftdi.IsOpen;
    }
}
