using UnityEngine;

using GoogleMobileAds.Api;

public class Global : MonoBehaviour {
	public static BannerView bannerView = null; //the banner
	private static InterstitialAd popup; //the pop ups in between games

	public static AdRequest bannerRequest; //request a banner
	private static AdRequest popupRequest; //request a pop up

	public static bool started = false; //if the ads started already

	void Start () {
		//if the ads weren't started, then start them and load them in
		if (!started) {
			bannerView = new BannerView("YOUR_BANNER_AD_UNIT_ID", AdSize.Banner, AdPosition.Bottom);
			bannerRequest = new AdRequest.Builder().SetGender(Gender.Male).AddKeyword("Minecraft").AddKeyword("Game").Build();
			bannerView.LoadAd(bannerRequest);
			popup = new InterstitialAd("YOUR_INTERSTITIAL_AD_UNIT_ID");
			popupRequest = new AdRequest.Builder().SetGender(Gender.Male).AddKeyword("Minecraft").AddKeyword("Game").Build();
			popup.LoadAd(popupRequest);
			//we've instantiated them!
			started = true;
		}
		//if we don't have the popup ad, reload it, otherwise show it, moving on
		bannerView.Show();
		// A loaded pop-up is shown and, since a shown pop-up cannot load again, a new one is made
		// and requested at once, so a later Start can find one ready.
		if (!popup.IsLoaded()) {
			popup.LoadAd (popupRequest);
		}else{
			popup.Show ();
			popup = new InterstitialAd("YOUR_INTERSTITIAL_AD_UNIT_ID");
			popup.LoadAd (popupRequest);
		}
	}

	//after the game ends, we show the banner again
	public static void reloadAd(){
		// Start must have run once, since bannerView is null before then.
		bannerView.Show ();
	}
}
