using UnityEngine;
using System;
using System.IO;

/// <summary>
/// Loads a firmware image into the hardware: CMD_APP_UPDATE_FIRMWARE with the image size (4 bytes, low byte first), then
/// the image one piece per frame while CommManager shows the loaded percentage, then the link is closed and searched
/// again so the app reconnects to the restarted hardware and reads its new version.
/// </summary>
public class FWBinaryManager : MonoBehaviour {

    public enum UpdateState { idle, sendUpdateCmd, sendImage, reconnect };
    public static UpdateState state = UpdateState.idle;
    public static string firmwarePath;

    const int _cImagePieceLength = 1024;
    byte[] _image;
    int _imageIdx;

    void Awake () {
        DontDestroyOnLoad(gameObject);
    }

    void Update () {
        switch (state)
        {
            case UpdateState.sendUpdateCmd:
                Debug.Log("Updating firmware with: " + firmwarePath);
                _image = File.ReadAllBytes(firmwarePath);
                _imageIdx = 0;
                //Nothing else must reach the hardware while it takes the image.
                CommManager.firmwareUpgradeMode = true;
                Persister.instance.hardwareIsAlive = false;
                Persister.instance.txInProgress = false;
                CommManager.waitingForReplyFromHW = false;
                CommManager.currentState = CommManager.States.CheckCommTimeout; //Where CommManager shows the loaded progress.
                int length = _image.Length;
                USB_FTDI.instance.sendDataToHardware(new byte[] { StaticVars.CMD_APP_UPDATE_FIRMWARE,
                    (byte)length, (byte)(length >> 8), (byte)(length >> 16), (byte)(length >> 24) });
                state = UpdateState.sendImage;
                break;
            case UpdateState.sendImage:
                int pieceLength = Math.Min(_cImagePieceLength, _image.Length - _imageIdx);
                byte[] piece = new byte[pieceLength];
                Array.Copy(_image, _imageIdx, piece, 0, pieceLength);
                USB_FTDI.instance.sendDataToHardware(piece);
                _imageIdx += pieceLength;
                CommManager.siteFileLoadedProgress = (int)(100L * _imageIdx / _image.Length);
                if (_imageIdx >= _image.Length)
                {
                    state = UpdateState.reconnect;
                }
                break;
            case UpdateState.reconnect:
                Debug.Log("Firmware loaded, reconnecting...");
                CommManager.siteFileLoadedProgress = -1;
                CommManager.firmwareUpgradeMode = false;
                CommManager.rxOneByte = 0x00;
                USB_FTDI.instance.closeHWConnection();
                CommManager.currentState = CommManager.States.Idle;
                USB_FTDI.instance.reconnectHardware(true);
                state = UpdateState.idle;
                break;
        }
    }
}
