/// <summary>
/// AdColony zone ids: free coins, case reroll and the survival video.
/// </summary>
public static class MyV4VC
{
	public static string zoneId = "ADCOLONY_ZONE_ID_1";
	public static string caseZone = "ADCOLONY_ZONE_ID_2";
	public static string videoZone = "ADCOLONY_ZONE_ID_3";
}
