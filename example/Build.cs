using UnityEngine;
using UnityEngine.UI;

/// <summary>Small helpers the scene builders use to make objects the way an editor would.</summary>
public static class Build
{
    /// <summary>A plain object under parent (null: scene root).</summary>
    public static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        if (!active) go.SetActive(false);
        return go;
    }

    /// <summary>A UI object (RectTransform) under parent.</summary>
    public static GameObject Ui(string name, Transform parent = null, bool active = true)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        if (!active) go.SetActive(false);
        return go;
    }

    public static T Add<T>(GameObject go) where T : Component
    {
        return go.AddComponent<T>();
    }

    public static Text Text(string name, Transform parent, string text = "", bool active = true)
    {
        Text t = Ui(name, parent, active).AddComponent<Text>();
        t.text = text;
        return t;
    }

    public static Image Image(string name, Transform parent, bool active = true)
    {
        return Ui(name, parent, active).AddComponent<Image>();
    }

    /// <summary>A button with an Image and a child Text holding its label.</summary>
    public static Button Button(string name, Transform parent, string label = null, bool active = true)
    {
        GameObject go = Ui(name, parent, active);
        go.AddComponent<Image>();
        Button b = go.AddComponent<Button>();
        if (label != null) Text("Text", go.transform, label);
        return b;
    }
}
