public class RTAObject
{
	public byte[] rtaData;
	public void initRTAData()
	{
		// 30 bytes, the same as cMaxNumRTABands. rtaData stays null until this is called.
		rtaData = new byte[30];
	}
}
