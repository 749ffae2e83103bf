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

    /// <summary>A button whose onClick does what the scene's UI binding does.</summary>
    public static Button Button(string name, Transform parent, string label, UnityEngine.Events.UnityAction onClick, bool active = true)
    {
        Button b = Button(name, parent, label, active);
        b.onClick.AddListener(onClick);
        return b;
    }

    public static InputField Input(string name, Transform parent, string text = "")
    {
        InputField f = Ui(name, parent).AddComponent<InputField>();
        f.text = text;
        return f;
    }

    /// <summary>A UI object with a RectTransform of the given size at the given anchored position.</summary>
    public static RectTransform Rect(string name, Transform parent, float x, float y, float w, float h, bool active = true)
    {
        RectTransform r = (RectTransform)Ui(name, parent, active).transform;
        r.anchoredPosition = new Vector2(x, y);
        r.sizeDelta = new Vector2(w, h);
        return r;
    }
}
