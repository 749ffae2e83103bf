using Xunit;

public class SmokeTests
{
    [Fact]
    public void NewPlayerReachesMainMenu()
    {
        Harness.Start();
        Harness.Until(() => UnityEngine.GameObject.Find("NameInput") != null, "new player screen");
        Harness.Run("type NameInput Alice", "press StartBtn");
        Harness.UntilShown("Version: v" + Settings.VERSION);
    }
}
