using UnityEngine;

/// <summary>The game's scene list: the menu at index 0, then one match scene per map name.</summary>
public static class Scenes
{
    public static void Register()
    {
        EngineHost.RegisterScene("Menu", 0, MenuScene.Build);
        for (int i = 0; i < MatchScene.MapNames.Length; i++)
        {
            string map = MatchScene.MapNames[i];
            EngineHost.RegisterScene(map, i + 1, () => MatchScene.Build(map));
        }
        MenuScene.RegisterPrefabs();
        MatchScene.RegisterPrefabs();
    }
}
