// Stands in for the FTDI D2XX driver's .NET wrapper (FTD2XX_NET.FTDI): only the members USB_FTDI calls.
// The one device it can find is the simulated DSP unit (DspUnit.Current); none is attached unless DSP_UNIT names a model.
namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS { FT_OK, FT_DEVICE_NOT_FOUND, FT_DEVICE_NOT_OPENED }

        DspUnit _unit;

        public bool IsOpen
        {
            get { return _unit != null; }
        }

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = (DspUnit.Current != null) ? 1u : 0u;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// The index is ignored: any value opens the one simulated unit, whereas the D2XX wrapper
        /// opens the device at that position in its device list.
        /// </summary>
        public FT_STATUS OpenByIndex(uint index)
        {
            if (DspUnit.Current == null)
            {
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            }
            _unit = DspUnit.Current;
            _unit.Open();
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            if (_unit != null)
            {
                _unit.Close();
            }
            _unit = null;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            if (_unit == null)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
            _unit.Receive(dataBuffer, numBytesToWrite);
            numBytesWritten = (uint)numBytesToWrite;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetRxBytesAvailable(ref uint RxQueue)
        {
            if (_unit == null)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
            RxQueue = (uint)_unit.Poll();
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            if (_unit == null)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
            numBytesRead = (uint)_unit.Send(dataBuffer, (int)numBytesToRead);
            return FT_STATUS.FT_OK;
        }
    }
}
