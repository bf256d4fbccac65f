public class RTAObject
{
	public byte[] rtaData;
	public void initRTAData()
	{
		// rtaData stays null until this is called.
		rtaData = new byte[StaticVars.cMaxNumRTABands];
	}
}
