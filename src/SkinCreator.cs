/*
 * Runs an in-game editor for a character skin texture whose part rectangles assume a 32-row sheet,
 * and keeps a named list of skins in PlayerPrefs. loadSkin cuts the working texture temp into four
 * sections of rectangular parts, each with its own small texture. clickCanvas, undo and redo paint
 * into the open part's texture, and applySkin copies every part back into temp and puts it on the
 * model. save and saveCharacter encode temp as Base64 PNG into the CustomSkin whose name equals
 * skinName. saveSkins writes the whole list as one PlayerPrefs string, which loadSkins and
 * getCustomSkin parse back. Undo and redo snapshots belong to one part, so both stacks are cleared
 * whenever a skin or part is opened.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

public class SkinCreator : MonoBehaviour
{
    /// <summary>
    /// setBrush sets this from an int, so this order (Pencil 0 through Eyedropper 4) must match the
    /// digits in the "Brush0" to "Brush4" object names.
    /// </summary>
    private enum BrushType { Pencil, Brush, Fill, Eraser, Eyedropper }
    /// <summary>
    /// The full skin being edited. loadSkin copies part textures out of it and applySkin writes
    /// them back.
    /// </summary>
    public Texture2D temp;
    public SkinnedMeshRenderer renderer;
    public Transform partsBtn;
    public Canvas mainCanvas;
    public Transform editPart;
    public Transform canvas;
    /// <summary>
    /// Once a part is opened this is the same object as currentPart.texture, so painting it edits
    /// the part directly.
    /// </summary>
    private Texture2D canvasTexture;
    public Transform colorPalette;
    private Texture2D colorTexture;
    public Text partText;
    public Color currentColor = Color.white;
    private SkinCreator.BrushType brush;
    /// <summary>
    /// The four palette slots shown by setColorPreviews. currentColorIndex picks which slot
    /// clickColorPalette and the eyedropper overwrite.
    /// </summary>
    public Color[] colors = new Color[4];
    public int currentColorIndex;
    /// <summary>
    /// Starts as four nulls and is filled by loadSkin, which must run before getSection or
    /// openSection.
    /// </summary>
    public SkinSection[] sections = new SkinSection[4];
    private SkinPart currentPart;
    private SkinSection currentSection;
    private Transform partTransform;

    [Header("Camera Transitions")]
    public Vector3 defaultPos;
    public Vector3 fullBodyPos;
    public Vector3 headPos;
    public Vector3 bodyPos;
    public Vector3 legsPos;
    public Transform camera;
    /// <summary>
    /// The target the camera eases toward in Update. The view methods do nothing but set it.
    /// </summary>
    public Vector3 dest;
    
    /// <summary>
    /// The name of the CustomSkin entry that save and saveCharacter overwrite.
    /// </summary>
    public string skinName;

    /// <summary>
    /// Undo stack of pixel snapshots. Each entry holds positions and the colors they had before the
    /// change, with no reference to a part, so it only fits the part that is open now.
    /// </summary>
    private List<SkinAction> history = new List<SkinAction>();
    /// <summary>
    /// Redo stack. undo fills it and any new canvas click clears it.
    /// </summary>
    private List<SkinAction> future = new List<SkinAction>();
    public Image undoBtn, redoBtn;
    public Sprite undoSprite, redoSprite, undoDisabled, redoDisabled;

    public List<CustomSkin> customSkins = new List<CustomSkin>();
    /// <summary>
    /// The last instance that ran Awake, used as a global access point.
    /// </summary>
    public static SkinCreator instance;
    /// <summary>
    /// The part pixel painted by the previous clickCanvas call; (-1,-1) means no stroke is in
    /// progress.
    /// </summary>
    private Vector2 lastPos;

    void Awake()
    {
        instance = this;
        dest = defaultPos;
    }

    public void init()
    {
        // Works on a copy so painting never changes the loaded resource texture.
        temp = copyTexture(Resources.Load<Texture2D>("DefaultSkin"));

        loadSkin();

        colorTexture = (Texture2D)colorPalette.GetComponent<Image>().mainTexture;
        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = Color.white;
        }

        history.Clear();
        future.Clear();
        redoBtn.sprite = redoDisabled;
        undoBtn.sprite = undoDisabled;
        currentColor = Color.white;
        currentColorIndex = 0;

        // Runs only when nothing is stored: the default texture is saved as a skin named "Custom
        // Skin" before loadSkins reads the list again.
        if (PlayerPrefs.GetString("customSkins").Equals(string.Empty))
        {
            createCustomSkin("Custom Skin", textureToString(temp));
            Debug.LogWarning("Skins: " + customSkins.Count);
        }
        // loadSkins clears customSkins and rebuilds it from PlayerPrefs, replacing the objects
        // created above.
        loadSkins();
    }

    public void save()
    {
        // Every entry whose name equals skinName exactly (case-sensitive) receives the current
        // texture.
        foreach (CustomSkin skin in customSkins.ToArray())
        {
            if (skin.name.Equals(skinName))
            {
                skin.data = textureToString(temp);
            }
        }
        saveSkins();
        MenuHandler.instance.openMenu("Store");
        StoreManager.instance.populateContent("Skins2");
    }

    public void open(CustomSkin skin)
    {
        temp = skin.getTexture();
        skinName = skin.name;

        loadSkin();

        colorTexture = (Texture2D)colorPalette.GetComponent<Image>().mainTexture;
        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = Color.white;
        }

        currentColor = Color.white;
        currentColorIndex = 0;

        history.Clear();
        future.Clear();
        redoBtn.sprite = redoDisabled;
        undoBtn.sprite = undoDisabled;

        // Writes the freshly loaded part textures back and puts temp on the model, so the skin
        // shows before any edit.
        applySkin();
        MenuHandler.instance.openMenu("SkinCreator");
    }

    /// <summary>
    /// Parses PlayerPrefs directly instead of customSkins, so it needs no editor instance. Names
    /// compare case-insensitively and the first match wins.
    /// </summary>
    public static CustomSkin getCustomSkin(string name)
    {
        String dataString = PlayerPrefs.GetString("customSkins");
        if (dataString.Length > 0)
        {
            // Splitting "A,x;B,y;" yields "A,x", "B,y" and a trailing "", which the length check
            // below skips.
            string[] data = dataString.Split(";".ToCharArray());
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i].Length < 2)
                    continue;
                string[] skinData = data[i].Split(",".ToCharArray());
                CustomSkin skin = new CustomSkin(skinData[0], skinData[1]);
                if (skinData[0].ToLower().Equals(name.ToLower()))
                {
                    return skin;
                }
            }
        }
        return null;
    }

    public Texture2D getCurrentCustomSkin()
    {
        foreach (CustomSkin skin in customSkins)
        {
            // Matches the stored "character" value case-sensitively. Returns null when no custom
            // skin has that name.
            if (skin.name.Equals(Saving.getValue("character")))
            {
                return skin.getTexture();
            }
        }
        return null;
    }

    /// <summary>
    /// PNG bytes as Base64, the same form saveCharacter writes and saveSkins stores.
    /// </summary>
    public string textureToString(Texture2D texture)
    {
        byte[] bytes = texture.EncodeToPNG();
        return Convert.ToBase64String(bytes);
    }

    /// <summary>
    /// Same update as save, but it stays in the editor and does not refresh the store.
    /// </summary>
    public void saveCharacter()
    {
        foreach (CustomSkin skin in customSkins.ToArray())
        {
            if (skin.name.Equals(skinName))
            {
                skin.data = Convert.ToBase64String(temp.EncodeToPNG());
            }
        }
        saveSkins();
    }

    /// <summary>
    /// Case-insensitive like getCustomSkin, while deleteSkin and save match names exactly.
    /// </summary>
    public bool skinExists(string name)
    {
        foreach (CustomSkin skin in customSkins)
        {
            if (skin.name.ToLower().Equals(name.ToLower()))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Persists the list even when no name matched.
    /// </summary>
    public void deleteSkin(string name)
    {
        for (int i = 0; i < customSkins.Count; i++)
        {
            if (customSkins[i].name.Equals(name))
            {
                customSkins.RemoveAt(i);
            }
        }
        saveSkins();
    }

    /// <summary>
    /// Adds and persists at once with no duplicate-name check; skinExists can be called first.
    /// </summary>
    public CustomSkin returnCustomSkin(string name, string data)
    {
        CustomSkin skin = new CustomSkin(name, data);
        customSkins.Add(skin);
        saveSkins();
        return skin;
    }

    public void createCustomSkin(string name, string data)
    {
        customSkins.Add(new CustomSkin(name, data));
        saveSkins();
    }

    /// <summary>
    /// Storage format is "name,base64png;" per skin. Base64 never contains "," or ";", but a skin
    /// name containing either would split wrongly on load. An empty list writes an empty string.
    /// </summary>
    public void saveSkins()
    {
        string dataString = string.Empty;
        if (customSkins.Count < 1)
        {
            PlayerPrefs.SetString("customSkins", dataString);
            return;
        }

        foreach (CustomSkin cSkin in customSkins)
        {
            dataString += cSkin.name + "," + cSkin.data + ";";
        }

        PlayerPrefs.SetString("customSkins", dataString);
    }

    /// <summary>
    /// Inverse of saveSkins. Entries shorter than two characters, such as the empty piece after the
    /// final ";", are skipped.
    /// </summary>
    public void loadSkins()
    {
        String dataString = PlayerPrefs.GetString("customSkins");
        customSkins.Clear();

        if (dataString.Length > 0)
        {
            string[] data = dataString.Split(";".ToCharArray());
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i].Length < 2)
                    continue;
                string[] skinData = data[i].Split(",".ToCharArray());
                CustomSkin skin = new CustomSkin(skinData[0], skinData[1]);
                customSkins.Add(skin);
            }
        }
    }

    void Update()
    {
        // A stroke ends when the pointer is lifted, so the next one may paint the last pixel again.
        if (!Input.GetMouseButton(0))
            lastPos = new Vector2(-1, -1);
        // Each frame covers 5×deltaTime of the remaining distance, about 8% at 60 fps, so motion
        // slows near dest. It stops once within 0.1 units.
        if (Vector3.Distance(camera.position, dest) > 0.1f)
            camera.position = Vector3.Lerp(camera.position, dest, Time.deltaTime * 5.0f);
    }

    /// <summary>
    /// Only moves the camera; unlike viewFullBody it leaves partText unchanged.
    /// </summary>
    public void openMenu()
    {
        dest = fullBodyPos;
    }

    public void viewFullBody()
    {
        dest = fullBodyPos;
        partText.text = "Select a Part";
    }

    public void setColor(Image image)
    {
        currentColor = image.color;
    }

    /// <summary>
    /// Builds new SkinSection and SkinPart objects on every call, so earlier currentPart or
    /// canvasTexture references no longer belong to sections. Offsets are measured from the top;
    /// getY flips them, so Head Front (8×8 at 8,8) reads temp from y = 32 − 16 = 16.
    /// </summary>
    public void loadSkin()
    {
        sections[0] = new SkinSection("Head",
            new SkinPart("Front", 8, 8, 8, 8),
            new SkinPart("Right", 8, 8, 0, 8),
            new SkinPart("Left", 8, 8, 16, 8),
            new SkinPart("Top", 8, 8, 8, 0),
            new SkinPart("Bottom", 8, 8, 16, 0),
            new SkinPart("Back", 8, 8, 24, 8));

        sections[1] = new SkinSection("Body",
            new SkinPart("Front", 8, 12, 20, 20),
            new SkinPart("Right", 4, 12, 16, 20),
            new SkinPart("Left", 4, 12, 28, 20),
            new SkinPart("Top", 8, 4, 20, 16),
            new SkinPart("Bottom", 8, 4, 28, 16),
            new SkinPart("Back", 8, 12, 32, 20));

        sections[2] = new SkinSection("Arms",
            new SkinPart("Front", 4, 12, 44, 20),
            new SkinPart("Right", 4, 12, 40, 20),
            new SkinPart("Left", 4, 12, 48, 20),
            new SkinPart("Shoulder", 4, 4, 44, 16),
            new SkinPart("Hand", 4, 4, 48, 16),
            new SkinPart("Back", 4, 12, 52, 20));

        sections[3] = new SkinSection("Legs",
            new SkinPart("Front", 4, 12, 4, 20),
            new SkinPart("Right", 4, 12, 0, 20),
            new SkinPart("Left", 4, 12, 8, 20),
            new SkinPart("Back", 4, 12, 12, 20),
            new SkinPart("Top", 4, 4, 4, 16),
            new SkinPart("Foot", 4, 4, 8, 16));

        // temp must be readable and at least 56 wide and 32 tall, because the rightmost rectangle
        // (Arms Back at x 52, width 4) ends at 56.
        foreach (SkinSection section in sections)
        {
            foreach (SkinPart part in section.parts)
            {
                int x = part.offSetX;
                int y = part.getY();

                part.texture.SetPixels(0, 0, part.width, part.height, temp.GetPixels(x, y, part.width, part.height));
                // Point filtering keeps each texel crisp when the small part texture is magnified
                // on the canvas.
                part.texture.filterMode = FilterMode.Point;
                part.texture.Apply();
            }

        }
    }

    /// <summary>
    /// Each part goes back to the same rectangle loadSkin read it from, so areas of temp outside
    /// every rectangle stay as they were.
    /// </summary>
    public void applySkin()
    {
        foreach (SkinSection section in sections)
        {
            foreach (SkinPart part in section.parts)
            {
                int x = part.offSetX;
                int y = part.getY();
                temp.SetPixels(x, y, part.width, part.height, part.texture.GetPixels(0, 0, part.width, part.height));
            }
        }
        temp.filterMode = FilterMode.Point;
        temp.Apply();
        renderer.material.mainTexture = temp;
    }

    /// <summary>
    /// Needs five scene objects named "Brush0" to "Brush4", each with a Text on its first child.
    /// The chosen one turns green and the rest white.
    /// </summary>
    public void setBrush(int type)
    {
        brush = (BrushType)type;
        for (int i = 0; i < 5; i++)
        {
            GameObject currentGO = GameObject.Find("Brush" + i);
            currentGO.transform.GetChild(0).GetComponent<Text>().color = Color.white;
            if (i == type)
            {
                currentGO.transform.GetChild(0).GetComponent<Text>().color = Color.green;
            }
        }
    }

    /// <summary>
    /// Maps a screen point to a pixel of the open part. The offset from the canvas position is
    /// divided by the on-screen size (sizeDelta × scaleFactor), scaled to part pixels and floored.
    /// With a 280-wide canvas, scale 1 and an 8-wide part, a point 70 units right gives 70/280×8 =
    /// 2.
    /// </summary>
    private Vector2 screenToCanvas(Vector2 pos)
    {
        float scale = mainCanvas.scaleFactor;
        return new Vector2(Mathf.FloorToInt((pos.x - canvas.position.x) / (this.canvas.GetComponent<RectTransform>().sizeDelta.x * scale) * this.currentPart.width), Mathf.FloorToInt((pos.y - canvas.position.y) / (this.canvas.GetComponent<RectTransform>().sizeDelta.y * scale) * this.currentPart.height));
    }

    /// <summary>
    /// Same mapping onto a fixed 32×32 grid over the palette image, whatever the palette texture's
    /// size.
    /// </summary>
    private Vector2 screenToColorPalette(Vector2 pos)
    {
        float scale = this.mainCanvas.scaleFactor;
        return new Vector2(Mathf.FloorToInt((pos.x - this.colorPalette.position.x) / (this.colorPalette.GetComponent<RectTransform>().sizeDelta.x * scale) * 32), Mathf.FloorToInt((pos.y - this.colorPalette.position.y) / (this.colorPalette.GetComponent<RectTransform>().sizeDelta.y * scale) * 32));
    }

    public void clickColorPalette()
    {
        Vector2 v = this.screenToColorPalette(Input.mousePosition);
        // Clamping keeps clicks on the border inside 0–31.
        int x = (int)Mathf.Clamp(v.x, 0, 31);
        int y = (int)Mathf.Clamp(v.y, 0, 31);

        // Reads texel (x, y) directly, so grid cells match texels only if the palette texture is
        // 32×32.
        Color colorAt = this.colorTexture.GetPixel(x, y);
        colors[currentColorIndex] = colorAt;
        currentColor = colorAt;
        setColorPreviews();
    }

    /// <summary>
    /// Expects an object named "Colors" whose children are the palette buttons in slot order, each
    /// with at least two Outline components; the second one marks the selection. There must be no
    /// more children than entries in colors.
    /// </summary>
    public void setColorPreviews()
    {
        var colorButtons = GameObject.Find("Colors").transform;
        for (int i = 0; i < colorButtons.childCount; i++)
        {
            colorButtons.GetChild(i).GetComponent<Image>().color = colors[i];
            if (currentColorIndex == i)
            {
                colorButtons.GetChild(i).GetComponents<Outline>()[1].effectColor = Color.green;
            }
            else
            {
                colorButtons.GetChild(i).GetComponents<Outline>()[1].effectColor = Color.black;
            }
        }
    }

    public void selectColorIndex(Transform transform)
    {
        // The digits after the first five characters give the slot, so a button named "Color2"
        // selects index 2. A name of five characters or fewer, or one with no number there, makes
        // Substring or int.Parse throw.
        int index = int.Parse(transform.name.Substring(5));
        currentColorIndex = index;
        currentColor = colors[index];

        setColorPreviews();
    }

    public void clickCanvas()
    {
        // A pointer outside the canvas is clamped onto the nearest edge pixel.
        Vector2 v = this.screenToCanvas(Input.mousePosition);
        int x = (int)Mathf.Clamp(v.x, 0, currentPart.width - 1);
        int y = (int)Mathf.Clamp(v.y, 0, currentPart.height - 1);
        // Holding the pointer on one pixel adds no duplicate history entries. Update resets
        // lastPos when the button is released.
        if (x == lastPos.x && y == lastPos.y)
        {
            return;
        }

        switch (this.brush)
        {
            case SkinCreator.BrushType.Pencil:
                this.addHistory(new SkinAction(x, y, canvasTexture.GetPixel(x, y)));
                canvasTexture.SetPixel(x, y, currentColor);
                break;
            case SkinCreator.BrushType.Brush:
                // A plus-shaped stamp. All five positions are recorded, but only neighbors inside
                // the part are painted.
                Vector2[] pos = new Vector2[]{
                    new Vector2(x, y),
                    new Vector2(x + 1, y),
                    new Vector2(x - 1, y),
                    new Vector2(x, y + 1),
                    new Vector2(x, y - 1) };
                Color[] colors = new Color[pos.Length];
                for (int k = 0; k < colors.Length; k++){
                    colors[k] = canvasTexture.GetPixel((int)pos[k].x, (int)pos[k].y);
                }
                this.addHistory(new SkinAction(pos, colors));
                canvasTexture.SetPixel(x, y, this.currentColor);
                if (x + 1 <= this.currentPart.width - 1)
                {
                    canvasTexture.SetPixel(x + 1, y, this.currentColor);
                }
                if (x - 1 >= 0)
                {
                    canvasTexture.SetPixel(x - 1, y, this.currentColor);
                }
                if (y + 1 <= this.currentPart.height - 1)
                {
                    canvasTexture.SetPixel(x, y + 1, this.currentColor);
                }
                if (y - 1 >= 0)
                {
                    canvasTexture.SetPixel(x, y - 1, this.currentColor);
                    break;
                }
                break;
            case SkinCreator.BrushType.Eraser:
                this.addHistory(new SkinAction(x, y, canvasTexture.GetPixel(x, y)));
                // Erasing paints white, the same color new part textures start with.
                canvasTexture.SetPixel(x, y, Color.white);
                break;
            case SkinCreator.BrushType.Fill:
                // Not a flood fill: every pixel of the part is replaced with currentColor, and
                // every old color is stored so one undo restores the whole part.
                List<Vector2> posList = new List<Vector2>();
                List<Color> colorList = new List<Color>();
                for (int i = 0; i < canvasTexture.width; i++)
                {
                    for (int j = 0; j < canvasTexture.height; j++)
                    {
                        posList.Add(new Vector2(i, j));
                        colorList.Add(canvasTexture.GetPixel(i, j));
                        
                            canvasTexture.SetPixel(i, j, currentColor);
                    }
                }
                this.addHistory(new SkinAction(posList.ToArray(), colorList.ToArray()));
                break;
            case SkinCreator.BrushType.Eyedropper:
                // Changes only the current color and palette slot. No history entry is added, but
                // the shared steps after the switch still run and clear redo.
                Color colorAt = canvasTexture.GetPixel(x, y);
                currentColor = colorAt;
                this.colors[currentColorIndex] = currentColor;
                setColorPreviews();
                break;
        }
        // Uploads the pixel changes before the sprite is rebuilt from the texture.
        canvasTexture.Apply();
        // Each click builds a new Sprite, so the previous one is destroyed to stop them piling up;
        // the texture itself is kept.
        Destroy(this.canvas.GetComponent<Image>().sprite);
        this.canvas.GetComponent<Image>().sprite = Sprite.Create(this.currentPart.texture, new Rect(0f, 0f, this.currentPart.width, this.currentPart.height), Vector2.zero);
        this.lastPos = new Vector2(x, y);
        // A new edit discards anything undone earlier.
        this.future.Clear();
        this.redoBtn.sprite = this.redoDisabled;
        // Copies all parts back into temp so the model updates on every click.
        applySkin();
    }

    public void undo()
    {
        if (this.history.Count > 0)
        {
            // Applies the newest snapshot and in the same pass captures the colors it overwrites,
            // giving an inverse action that redo can apply again.
            SkinAction skinAction = this.history[this.history.Count - 1];
            List<Vector2> positions = new List<Vector2>();
            List<Color> replacedColors = new List<Color>();
            for (int i = 0; i < skinAction.pos.Length; i++)
            {
                positions.Add(skinAction.pos[i]);
                replacedColors.Add(this.canvasTexture.GetPixel((int)skinAction.pos[i].x, (int)skinAction.pos[i].y));
                this.canvasTexture.SetPixel((int)skinAction.pos[i].x, (int)skinAction.pos[i].y, skinAction.colors[i]);
            }
            this.canvasTexture.Apply();
            this.history.RemoveAt(this.history.Count - 1);
            this.addFuture(new SkinAction(positions.ToArray(), replacedColors.ToArray()));
            this.redoBtn.sprite = this.redoSprite;
            applySkin();
            if (this.history.Count < 1)
            {
                this.undoBtn.sprite = this.undoDisabled;
            }
        }
    }

    /// <summary>
    /// Mirror of undo: restores the newest redo snapshot and pushes its inverse onto history, which
    /// turns the undo icon back on through addHistory.
    /// </summary>
    public void redo()
    {
        if (this.future.Count > 0)
        {
            SkinAction skinAction = this.future[this.future.Count - 1];
            List<Vector2> positions = new List<Vector2>();
            List<Color> replacedColors = new List<Color>();
            for (int i = 0; i < skinAction.pos.Length; i++)
            {
                positions.Add(skinAction.pos[i]);
                replacedColors.Add(this.canvasTexture.GetPixel((int)skinAction.pos[i].x, (int)skinAction.pos[i].y));
                this.canvasTexture.SetPixel((int)skinAction.pos[i].x, (int)skinAction.pos[i].y, skinAction.colors[i]);
            }
            this.canvasTexture.Apply();
            this.future.RemoveAt(this.future.Count - 1);
            this.addHistory(new SkinAction(positions.ToArray(), replacedColors.ToArray()));
            applySkin();
            if (this.future.Count < 1)
            {
                this.redoBtn.sprite = this.redoDisabled;
            }
        }
    }

    public void addFuture(SkinAction skinAction)
    {
        // Drops the oldest entry once more than 50 are held. At 51 entries one is removed and the
        // new one brings the count back to 51, so the stack never exceeds 51.
        if (this.future.Count > 50)
        {
            this.future.RemoveAt(0);
        }
        this.redoBtn.sprite = this.redoSprite;
        this.future.Add(skinAction);
    }

    public void addHistory(SkinAction skinAction)
    {
        // Same cap as addFuture: at most 51 undo steps, oldest discarded first.
        if (this.history.Count > 50)
        {
            this.history.RemoveAt(0);
        }
        this.undoBtn.sprite = this.undoSprite;
        this.history.Add(skinAction);
    }

    /// <summary>
    /// Needs openSection to have set currentSection, and the clicked object's name selects the
    /// part. currentPart is assigned before the null check, so an unknown name leaves it null.
    /// </summary>
    public void openPart(Transform transform)
    {
        SkinPart part = currentSection.getPart(transform.gameObject.name);
        this.currentPart = part;
        if (part == null)
            return;
        // Snapshots hold positions without a part, so history from another part must not survive
        // the switch.
        this.history.Clear();
        this.future.Clear();
        this.redoBtn.sprite = this.redoDisabled;
        this.undoBtn.sprite = this.undoDisabled;
        this.partTransform = transform.parent;
        this.partTransform.gameObject.SetActive(false);
        this.editPart.gameObject.SetActive(true);
        this.partText.text = this.currentSection.name + " - " + part.name;
        // 35 units per pixel, with height capped at 280 (8 pixels). A 4×12 leg face gets 140×280,
        // so parts 12 pixels tall are squashed vertically.
        this.canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(this.currentPart.width*35, Mathf.Clamp(this.currentPart.height * 35, 0, 280));
        // Centers the canvas in a 280-square area using integer division. Width 4 gives x =
        // 91.19994 + 70. Heights over 8 give a negative offset that clamps to 0, so y stays at
        // -290.
        this.canvas.GetComponent<RectTransform>().anchoredPosition = new Vector2(91.19994f + (280 - this.currentPart.width*35)/2, (float)(-290 + Mathf.Clamp((280 - this.currentPart.height*35)/2, 0, 280)));
        // Sharing the part's texture means paint lands straight in the part that applySkin copies
        // into temp.
        this.canvasTexture = this.currentPart.texture;
        this.canvas.GetComponent<Image>().sprite = Sprite.Create(this.currentPart.texture, new Rect(0f, 0f, this.currentPart.width, this.currentPart.height), Vector2.zero);
        setColorPreviews();
        // Highlights the active brush button again for the newly shown panel.
        setBrush((int)brush);
    }

    /// <summary>
    /// Shows the part list again and restores the section title; editPart is not hidden here.
    /// </summary>
    public void closePart()
    {
        this.partTransform.gameObject.SetActive(true);
        this.partText.text = this.currentSection.name;
    }

    /// <summary>
    /// The clicked transform's name must equal a section name ("Head", "Body", "Arms" or "Legs").
    /// The section panel is shown and the parts button hidden even when no section matches.
    /// </summary>
    public void openSection(Transform sectTransform)
    {
        string name = sectTransform.gameObject.name;
        SkinSection section = getSection(name);
        this.currentSection = section;

        sectTransform.gameObject.SetActive(true);
        this.partsBtn.gameObject.SetActive(false);
        if (section == null)
        {
            Debug.LogError("Section null");
            return;
        }
        
        // "Arms" has no case, so the camera keeps its previous target.
        switch (section.name)
        {
            case "Head":
                this.dest = headPos;
                break;
            case "Body":
                this.dest = bodyPos;
                break;
            case "Legs":
                this.dest = legsPos;
                break;

        }
        this.partText.text = section.name;
        for (int j = 0; j < section.parts.Length; j++)
        {
            // Each part's thumbnail is a child named exactly like the part. Missing children are
            // logged and skipped.
            Transform partTransform = sectTransform.FindChild(section.parts[j].name);
            if (partTransform != null)
            {
                SkinPart part = section.parts[j];
                partTransform.GetComponent<Image>().sprite = Sprite.Create(part.texture, new Rect(0, 0, part.width, part.height), Vector2.zero);
            }
            else
            {
                Debug.LogError("Part null: " + section.parts[j].name);
            }
        }
    }

    /// <summary>
    /// Case-sensitive linear search. It throws on a null slot if loadSkin has not filled sections
    /// yet.
    /// </summary>
    public SkinSection getSection(string name)
    {
        for (int i = 0; i < sections.Length; i++)
        {
            if (sections[i].name.Equals(name))
            {
                return sections[i];
            }
        }
        return null;
    }

    public Texture2D generateBlankSkin()
    {
        // Uses the 64×32 ARGB32 layout the part rectangles assume. The pixels are set but not
        // applied, so the caller must call Apply before the texture renders.
        Texture2D skin = new Texture2D(64, 32, TextureFormat.ARGB32, false);
        Color skinColor = Util.rgbToColor(255F, 204F, 153F);
        for (var x = 0; x < 64; x++)
        {
            for (var y = 0; y < 32; y++)
            {
                skin.SetPixel(x, y, skinColor);
            }
        }
        return skin;
    }

    public Texture2D copyTexture(Texture2D texture)
    {
        // Makes a separate ARGB32 copy with point filtering; the source must be readable for
        // GetPixels.
        Texture2D temp = new Texture2D(texture.width, texture.height, TextureFormat.ARGB32, false);
        temp.SetPixels(texture.GetPixels());
        temp.filterMode = FilterMode.Point;
        temp.Apply();
        return temp;
    }
}
