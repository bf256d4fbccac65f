/// <summary>
/// Holds EQ UI state; GetCurrentBands turns eqType into a band count (10, 14 or 30) and gives 30
/// for any other value. eqType is static, so every instance shares it.
/// </summary>
public class EQObject{

	public int lastSliderUsedIdx = -1;

	public enum EQType { _30Bands, _10Bands, _14Bands };

	public bool drawEQEnabled = false;

	public bool autoEQOn = false;

	public static int eqType = (int)EQType._30Bands;

	public int GetCurrentBands()
	{
		switch (eqType)
		{
			case (int)EQType._10Bands:
				return 10;
			case (int)EQType._14Bands:
				return 14;
			case (int)EQType._30Bands:
				return 30;
			default:
				return 30;
		}
	}
		
}
