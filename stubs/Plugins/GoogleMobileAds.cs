// Stand-in for the Google mobile ads plugin: banner, interstitial and ad request builder. Calls are remembered in
// public fields; there is no ad inventory here, so nothing ever loads and IsLoaded stays false.
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
    public enum Gender { Unknown, Male, Female }

    public enum AdPosition { Top, Bottom, TopLeft, TopRight, BottomLeft, BottomRight, Center }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize(320, 50);
        public int width, height;
        public AdSize(int width, int height) { this.width = width; this.height = height; }
    }

    public class AdRequest
    {
        public Gender? gender;
        public List<string> keywords = new List<string>();

        public class Builder
        {
            readonly AdRequest request = new AdRequest();
            public Builder SetGender(Gender gender) { request.gender = gender; return this; }
            public Builder AddKeyword(string keyword) { request.keywords.Add(keyword); return this; }
            public AdRequest Build() { return request; }
        }
    }

    public class BannerView
    {
        public string adUnitId;
        public AdSize size;
        public AdPosition position;
        public List<AdRequest> requests = new List<AdRequest>();
        public int showCount;
        public bool visible;

        public BannerView(string adUnitId, AdSize size, AdPosition position)
        {
            this.adUnitId = adUnitId;
            this.size = size;
            this.position = position;
        }

        /// <summary>
        /// LoadAd only adds the request to requests; unlike the plugin, nothing is fetched, so no
        /// ad ever loads.
        /// </summary>
        public void LoadAd(AdRequest request) { requests.Add(request); }
        public void Show() { showCount++; visible = true; }
    }

    public class InterstitialAd
    {
        public string adUnitId;
        public List<AdRequest> requests = new List<AdRequest>();
        public int showCount;

        public InterstitialAd(string adUnitId) { this.adUnitId = adUnitId; }

        public void LoadAd(AdRequest request) { requests.Add(request); }
        /// <summary>
        /// Always false in this stub, while the plugin's interstitial returns true once a requested
        /// ad has loaded, so code that checks it before Show never shows one here.
        /// </summary>
        public bool IsLoaded() { return false; }
        public void Show() { showCount++; }
    }
}
