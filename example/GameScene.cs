/*
 * Builds the scene in code: Build creates each top-level object through Root, which leaves it
 * inactive and records it, nests children through Child, and fills private serialized fields by
 * name through Set. The two two-cell mask presets and the seven card prefabs come first, because
 * the masks' rewards and Stage's start list hold CardConstructors that point at those prefabs.
 * Stage, the finish view and the book view are then wired to these objects and to CanvasGroups
 * made by Group. Activation waits until the end, so every field is filled before any Awake or
 * OnEnable can read it.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Unity's part: the scene built in code. Objects are made inactive, their serialized fields set as
/// a scene file would set them, then activated, Stage first; prefabs stay inactive. Sprites,
/// textures, clips and materials are blank placeholders.
/// </summary>
public static class GameScene
{
    /// <summary>
    /// Holds only the roots of the current Build, in the order they were made, which is the order
    /// they are activated in at the end; it is cleared first so a second Build does not reach the
    /// previous build's objects.
    /// </summary>
    private static readonly List<GameObject> roots = new();

    public static void Build()
    {
        roots.Clear();

        var camera = Root("Main Camera").AddComponent<Camera>();
        // A half-height of 10 shows 20 world units over the stub camera's 720 pixels, 1/36 of a
        // unit per pixel, the same height as the 20 rows of mapSize at unitSize 1.
        camera.orthographicSize = 10;
        camera.transform.position = new Vector3(0, 0, -10);

        var title = Root("Title");
        title.AddComponent<SortingOrder>();
        // Nothing here adds a SpriteRenderer to Title, so this relies on SortingOrder bringing one
        // (AddComponent adds the types a RequireComponent names); otherwise GetComponent gives
        // null and the assignment throws.
        title.GetComponent<SpriteRenderer>().sortingOrder = 200;
        Root("Light").AddComponent<Light>();
        var bookButton = Root("BookButton");
        bookButton.AddComponent<BookViewButton>();
        bookButton.transform.position = new Vector3(13, 8, 0);

        var sun = Mask("Sun", "Sun", "A face that the morning lends to the day.", Line(1, 1, 1, -1), Line(3, -1, 3, 1));
        var moon = Mask("Moon", "Moon", "Half a face, kept for the night.", Line(1, -1, 1, 0), Line(3, 0, 3, 1));

        var sunLeft = CardPrefab("SunLeft", (4, 4, sun, 0, CellColor.None));
        var sunRight = CardPrefab("SunRight", (0, 4, sun, 1, CellColor.None));
        var moonLeft = CardPrefab("MoonLeft", (4, 4, moon, 0, CellColor.None));
        // A Red cell hides its data until a red MaskCard covers it, and redMask below is the only
        // card given that colour.
        var moonRight = CardPrefab("MoonRight", (0, 4, moon, 1, CellColor.Red));
        var redMask = CardPrefab("RedMask");
        var maskCard = redMask.gameObject.AddComponent<MaskCard>();
        maskCard.maskColor = CellColor.Red;
        maskCard.maskTexture = new Texture2D { name = "red_mask" };
        // Two mask cells on one card: sun at card cell (4, 8) lands in cellPresets[4, 0], moon at
        // (4, 0) in cellPresets[4, 8].
        var lefts = CardPrefab("Lefts", (4, 8, sun, 0, CellColor.None), (4, 0, moon, 0, CellColor.None));
        var rights = CardPrefab("Rights", (0, 8, sun, 1, CellColor.None), (0, 0, moon, 1, CellColor.None));

        // Rewards are set only after the prefabs exist, because each CardConstructor holds a Card.
        sun.rewards = new() { Spawn(sunLeft, 6, 6), Spawn(sunRight, 14, 6) };
        moon.rewards = new() { Spawn(lefts, 6, 10), Spawn(rights, 22, 10) };

        var stageObject = Root("Stage");
        stageObject.AddComponent<AudioSource>();
        var stage = stageObject.AddComponent<Stage>();
        Set(stage, "mapSize", new Vector2Int(30, 20));
        Set(stage, "cardSize", new Vector2Int(5, 9));
        Set(stage, "unitSize", 1f);
        Set(stage, "edgeColor_common", new Color(0.2f, 0.2f, 0.2f));
        Set(stage, "edgeColor_hover", new Color(1, 1, 1));
        Set(stage, "edgeColor_drag", new Color(1, 0.8f, 0.2f));
        Set(stage, "edgeColor_pressed", new Color(0.5f, 0.5f, 1));
        Set(stage, "screenCamera", camera);
        Set(stage, "gameStarter", title);
        // Spawn makes new constructors, so this list shares no entries with sun.rewards even where
        // prefab and position are the same.
        Set(stage, "startConstructors", new List<CardConstructor> { Spawn(sunLeft, 6, 6), Spawn(sunRight, 14, 6), Spawn(moonLeft, 6, 15), Spawn(moonRight, 14, 15), Spawn(redMask, 22, 10) });
        Set(stage, "paper_fetch", new List<AudioClip> { new AudioClip { name = "paper_fetch" } });
        Set(stage, "paper_drop", new List<AudioClip> { new AudioClip { name = "paper_drop" } });

        // Made with new GameObject rather than Root, so it is never in roots and stays inactive;
        // deactivating it before AddComponent keeps MaskPart's Awake from running on this
        // template.
        var maskPart = new GameObject("MaskPart");
        maskPart.SetActive(false);
        Set(maskPart.AddComponent<MaskPart>(), "sharedMaterial", new Material { name = "mask_part" });

        var viewObject = Root("MaskFinishView");
        // The view's own group starts closed, while every child group below is created open.
        var finishView = Group(viewObject, false);
        var view = viewObject.AddComponent<MaskFinishView>();
        Set(view, "finishView", finishView);
        var labels = Group(Child("FinishLabels", viewObject), true);
        Set(view, "finishView_Labels", labels);
        Set(view, "finishLabel", Child("FinishLabel", labels.gameObject).AddComponent<Text>());
        Set(view, "titleLabel", Child("FinishTitle", labels.gameObject).AddComponent<Text>());
        Set(view, "inspirationLabel", Child("FinishInspiration", labels.gameObject).AddComponent<Text>());
        Set(view, "finishText_Available", "Something like a mask");
        Set(view, "finishText_EyeMatched", "The eyes meet");
        Set(view, "finishText_Complete", "A whole mask");
        Set(view, "mask_position", Child("MaskPosition", viewObject).transform);
        var groups = new Dictionary<string, CanvasGroup>();
        foreach (var name in new[] { "mask_Desk", "mask_UI_Main", "mask_UI_Light", "mask_UI_WaitingBodies" })
        {
            // Each name is both the child object's name and the view's field name; the dictionary
            // keeps the groups for the Combiled calls that follow.
            Set(view, name, groups[name] = Group(Child(name, viewObject), true));
        }
        Set(view, "desk", Combiled("desk", groups["mask_Desk"], maskPart, false));
        Set(view, "desk_Shadow", Combiled("desk_Shadow", groups["mask_Desk"], maskPart, true));
        Set(view, "ui_MainBody", Combiled("ui_MainBody", groups["mask_UI_Main"], maskPart, false));
        Set(view, "ui_MainBody_Light", Combiled("ui_MainBody_Light", groups["mask_UI_Light"], maskPart, true));
        Set(view, "ui_WaitingBodies", Combiled("ui_WaitingBodies", groups["mask_UI_WaitingBodies"], maskPart, false));
        Set(view, "UI_WaitingBodies_Light", Combiled("UI_WaitingBodies_Light", groups["mask_UI_WaitingBodies"], maskPart, true));

        var bookObject = Root("BookView");
        var main = Group(bookObject, false);
        var book = bookObject.AddComponent<BookView>();
        var content = Group(Child("BookContent", bookObject), true);
        Set(book, "main", main);
        Set(book, "content", content);
        Set(book, "numberLabel", Child("BookNumber", content.gameObject).AddComponent<Text>());
        Set(book, "titleLabel", Child("BookTitle", content.gameObject).AddComponent<Text>());
        Set(book, "inspirationLabel", Child("BookInspiration", content.gameObject).AddComponent<Text>());
        Set(book, "sprite", Child("BookImage", content.gameObject).AddComponent<Image>());
        Set(book, "maskPresets", new List<MaskPreset> { sun, moon });
        Set(book, "defaultSprite", new Sprite { name = "unknown_mask" });

        // Stage is activated first so its Awake and OnEnable run before those of any other root;
        // it is in roots too, but a second SetActive(true) on an active object wakes nothing
        // again.
        stageObject.SetActive(true);
        roots.ForEach(x => x.SetActive(true));
    }

    /// <summary>
    /// The object is inactive before any component is added, so components wait for the final
    /// activation instead of waking at once.
    /// </summary>
    private static GameObject Root(string name)
    {
        var root = new GameObject(name);
        root.SetActive(false);
        roots.Add(root);
        return root;
    }

    /// <summary>
    /// The child itself stays active but is inactive in the hierarchy under an inactive root, and
    /// it wakes when that root is activated.
    /// </summary>
    private static GameObject Child(string name, GameObject parent)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    /// <summary>
    /// A closed group is invisible (alpha 0), takes no input and lets raycasts through; an open one
    /// is the reverse.
    /// </summary>
    private static CanvasGroup Group(GameObject owner, bool open)
    {
        var group = owner.AddComponent<CanvasGroup>();
        group.alpha = open ? 1 : 0;
        group.interactable = open;
        group.blocksRaycasts = open;
        return group;
    }

    private static CombiledMask Combiled(string name, CanvasGroup group, GameObject maskPart, bool isLine)
    {
        var combiled = Child(name, group.gameObject).AddComponent<CombiledMask>();
        Set(combiled, "prefab", maskPart.GetComponent<MaskPart>());
        Set(combiled, "isLine", isLine);
        combiled.color = Color.white;
        combiled.lineColor = new Color(0.1f, 0.1f, 0.1f);
        return combiled;
    }

    /// <summary>
    /// Two cells side by side, x 0 and 1 in row 0; each one's edge faces the other.
    /// </summary>
    private static MaskPreset Mask(string name, string title, string inspiration, CellLinePart left, CellLinePart right)
    {
        var mask = ScriptableObject.CreateInstance<MaskPreset>();
        mask.name = name;
        mask.title = title;
        mask.inspiration = inspiration;
        mask.fullSprite = new Sprite { name = name + "_full" };
        mask.lineSprite = new Sprite { name = name + "_line" };
        mask.cellPresets = new MaskCellPreset[2, 1];
        mask.cellPresets[0, 0] = MaskCell(0, 1, left);
        mask.cellPresets[1, 0] = MaskCell(1, 3, right);
        return mask;
    }

    /// <summary>
    /// One body whose whole edge faces the other cell of the mask.
    /// </summary>
    private static MaskCellPreset MaskCell(int x, int edgeIndex, CellLinePart line)
    {
        // With edgeIndex 1, the cell at (0, 0) faces (0, 0) + RotateCW(up, 1) = (1, 0); edgeIndex
        // 3 from (1, 0) faces (0, 0).
        var body = new CellBodyPart();
        body.edges.Add(new CellEdgePart { edgeIndex = edgeIndex, start = -1, end = 1 });
        body.lines.Add(line);
        var data = new CellData();
        data.bodys.Add(body);
        return new MaskCellPreset { ID = new Vector2Int(x, 0), data = data };
    }

    private static CellLinePart Line(int aEdgeIndex, int aPosition, int bEdgeIndex, int bPosition)
    {
        return new CellLinePart { AEdgeIndex = aEdgeIndex, APosition = aPosition, BEdgeIndex = bEdgeIndex, BPosition = bPosition };
    }

    /// <summary>
    /// A 5x9 card prefab; each mask cell is given as card cell (i, j), which reads cellPresets[i, 8 - j].
    /// </summary>
    private static Card CardPrefab(string name, params (int i, int j, MaskPreset mask, int anchorX, CellColor color)[] maskCells)
    {
        var prefab = new GameObject(name);
        // Deactivated before the Card is added, so the prefab itself never wakes; copies made from
        // it by Instantiate do.
        prefab.SetActive(false);
        var card = prefab.AddComponent<Card>();
        card.cellPresets = new CardCellPreset[5, 9];
        for (var i = 0; i < 5; i++)
        {
            for (var j = 0; j < 9; j++)
            {
                card.cellPresets[i, j] = new CardCellPreset { ID = new Vector2Int(i, j) };
            }
        }
        foreach (var cell in maskCells)
        {
            var preset = card.cellPresets[cell.i, 8 - cell.j];
            preset.isMask = true;
            preset.mask = cell.mask;
            preset.maskAnchor = new Vector2Int(cell.anchorX, 0);
            preset.color = cell.color;
        }
        return card;
    }

    private static CardConstructor Spawn(Card card, int x, int y)
    {
        return new CardConstructor { card = card, position = new Vector2Int(x, y) };
    }

    private static void Set(object target, string field, object value)
    {
        // GetField sees fields declared on the target's type and the non-private ones it inherits;
        // a misspelled name returns null and throws here, and a value of the wrong type makes
        // SetValue throw.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }
}
