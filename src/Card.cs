/*
 * Drives a placeable game card on the stage grid: its drag and hover state, its rotation, how it
 * follows its grid cell, and its shader inputs. When play starts, each card builds a 5 by 9 grid
 * of cells from its cell presets and flood-fills mask body data across connected mask cells.
 * PrintToStage later copies that grid, rotated, onto the stage cells around the card's position. A
 * card that also has a MaskCard instead reveals or clears whatever lies beneath it. The data
 * classes at the end hold the body parts, edges and lines that GetRotated copies with their
 * indices turned by quarter turns.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using System.Linq;
using Sirenix.Serialization;

[RequireComponent(typeof(SpriteRenderer))]
[ExecuteAlways]
public class Card : SerializedMonoBehaviour
{
    public CardState state;
    [System.NonSerialized]
    public int rotation;
    private const float lightHeight = 2;

    [SerializeField]
    private SpriteRenderer shadowRenderer;
    [SerializeField]
    private SpriteRenderer colorRenderer;
    [SerializeField]
    private SpriteRenderer hiddenRenderer;
    [System.NonSerialized]
    private float height;
    private Color edgeColor;
    /// <summary>
    /// (-1, -1) means the card is not placed; Update stops snapping it to a cell and PrintToStage
    /// does nothing while it holds this value.
    /// </summary>
    public Vector2Int position = new Vector2Int(-1, -1);
    public bool isHorizontal {
        get {
            // Rotation is kept in 0..3 quarter turns, so odd values are the sideways orientations.
            return rotation % 2 == 1;
        }
    }
    private new SpriteRenderer renderer;
    private MaterialPropertyBlock mpb;
    private float seed;
    private void OnEnable() {
        renderer = GetComponent<SpriteRenderer>();
        mpb = new MaterialPropertyBlock();
        seed = UnityEngine.Random.Range(0, 10000);
        // Starting at lightHeight with a target of 0 makes a freshly enabled card ease down from a
        // raised height.
        height = lightHeight;
        disapearProgress = -0.1f;
        state = CardState.Common;
        edgeColor = Stage.EdgeColor_Common;
        if(Application.isPlaying) {
            // Cells are built only in play mode, since ExecuteAlways also runs OnEnable in the
            // editor.
            InitCells();
        }
    }
    public void SetOrder(int order) {
        renderer.sortingOrder = order;
        if (shadowRenderer) {
            // The child renderers sit one order below the card so they draw beneath it.
            shadowRenderer.sortingOrder = order - 1;
        }
        if (colorRenderer) {
            colorRenderer.sortingOrder = order - 1;
        }
        if (hiddenRenderer) {
            hiddenRenderer.sortingOrder = order - 1;
        }
        var pos = transform.position;
        // For example, order 100 gives z = -0.1; z falls as the order rises, keeping the depth in
        // step with the sorting order.
        pos.z = order * -0.001f;
        transform.position = new Vector3(pos.x, transform.position.y, pos.z);
    }
    public void Rotate(bool cw) {
        // Adding 3 is one step counter-clockwise modulo 4, so rotation 0 turned counter-clockwise
        // becomes 3.
        rotation += cw ? 1 : 3;
        rotation %= 4;
    }
    private float targetHeight;
    
    Color targetColor;
    int targetRotation;
    Vector2 targetPosition;
    void Update() {
        targetHeight = state == CardState.Drag ? Stage.DraggingHeight : 0;
        // Height eases toward Stage.DraggingHeight while dragging and back to 0 otherwise; the
        // scale and alpha below are derived from it.
        height = Mathf.Lerp(height, targetHeight, Time.deltaTime * 10);
        switch (state) {
            case CardState.Drag:
                targetColor = Stage.EdgeColor_Drag;
                break;
            case CardState.Hover:
                targetColor = Stage.EdgeColor_Hover;
                break;
            case CardState.Pressed:
                targetColor = Stage.EdgeColor_Pressed;
                break;
            default:
                targetColor = Stage.EdgeColor_Common;
                break;
        }
        edgeColor = Color.Lerp(edgeColor, targetColor, Time.deltaTime * 10);
        targetRotation = rotation * -90;
        // LerpAngle takes the shorter way round, so moving from 270 to 0 degrees does not spin the
        // card the long way.
        transform.eulerAngles = new Vector3(0, 0, Mathf.LerpAngle(transform.eulerAngles.z, targetRotation, Time.deltaTime * 10));
        // A card being dragged is positioned elsewhere, so only placed, non-dragged cards ease
        // toward their cell center.
        if(state != CardState.Drag && position != Vector2Int.one * -1 && Application.isPlaying) {
            targetPosition = Stage.instance.GetCellPosition(position).center;
            transform.position = Vector3.Lerp(transform.position, new Vector3(targetPosition.x, targetPosition.y, transform.position.z), Time.deltaTime * 10);
        }
        // Height 0 gives scale 1; height 1 gives Lerp(1, 1.5, 0.5) = 1.25.
        transform.localScale = Vector3.one * Mathf.Lerp(1, 1.5f, height / 2);
        var color = renderer.color;
        // Lerp clamps its factor, so alpha stays 1 up to height 1 and then falls linearly: height
        // 1.5 gives (0.75 - 0.5) * 2 = 0.5, and height 2 gives 0.
        color.a = Mathf.Lerp(1, 0, ((height / 2) - 0.5f) * 2);
        renderer.color = color;
        // One property block is reused for each renderer; each one reads its own block first, so
        // values already set on it are kept.
        renderer.GetPropertyBlock(mpb);
        mpb.SetFloat("_Height", height);
        mpb.SetFloat("_DisapearProgress", disapearProgress);
        mpb.SetFloat("_Seed", seed);
        mpb.SetColor("_EdgeColor", edgeColor);
        renderer.SetPropertyBlock(mpb);
        if (shadowRenderer) {
            // The shadow also takes height, while the colour and hidden layers below take only the
            // dissolve progress and seed.
            shadowRenderer.GetPropertyBlock(mpb);
            mpb.SetFloat("_Height", height);
            mpb.SetFloat("_DisapearProgress", disapearProgress);
            mpb.SetFloat("_Seed", seed);
            shadowRenderer.SetPropertyBlock(mpb);
        }
        if (colorRenderer) {
            colorRenderer.GetPropertyBlock(mpb);
            mpb.SetFloat("_DisapearProgress", disapearProgress);
            mpb.SetFloat("_Seed", seed);
            colorRenderer.SetPropertyBlock(mpb);
        }
        if (hiddenRenderer) {
            hiddenRenderer.GetPropertyBlock(mpb);
            mpb.SetFloat("_DisapearProgress", disapearProgress);
            mpb.SetFloat("_Seed", seed);
            hiddenRenderer.SetPropertyBlock(mpb);
        }
    }
    private bool isMouseIn;
    void OnMouseEnter() {
        isMouseIn = true;
        // Hover starts only on an idle card while no other card is being dragged.
        if(Stage.instance.draggingCard == null && state == CardState.Common) {
            state = CardState.Hover;
        }
    }
    void OnMouseExit() {
        isMouseIn = false;
        if (state == CardState.Hover) {
            state = CardState.Common;
        }
    }
    void OnMouseDown() {
        if (state == CardState.Hover) {
            state = CardState.Pressed;
        }
    }
    void OnMouseDrag() {
        if (state == CardState.Pressed) {
            // Dragging is handed to Stage, which is expected to move the card into the Drag state.
            Stage.instance.StartDraggingCard(this);
        }
    }
    void OnMouseUp() {
        if (state == CardState.Pressed) {
            state = CardState.Hover;
        } else if(state == CardState.Drag) {
            Stage.instance.FinishDraggingCard(this);
        }
        // Wherever the release happens, a card still under the pointer ends in Hover.
        if(isMouseIn) {
            state = CardState.Hover;
        }
    }
    [System.NonSerialized]
    public CardCell[,] cells;
    public void InitCells() {
        // Cells are indexed [column 0..4, row 0..8].
        cells = new CardCell[5, 9];
        for (int i = 0; i < 5; i++) {
            for (int j = 0; j < 9; j++) {
                cells[i, j] = new CardCell();
                cells[i, j].id = new Vector2Int(i, j);
            }
        }
        for (int i = 0; i < 5; i++) {
            for (int j = 0; j < 9; j++) {
                // Preset rows are read in reverse, so preset row 8 fills cell row 0.
                var preset = cellPresets[i, 8 - j];
                cells[i, j].color = preset.color;
                if(preset.isMask && preset.mask != null) {
                    // Each mask-start preset starts a new flood fill with its own visited set.
                    ExpandFullZone(new Vector2Int(i, j), preset.maskAnchor, new Vector2Int(0, 0), preset.maskRotation, preset.mask, new HashSet<CardCell>());
                }
            }
        }
    }
    MaskCard maskCard;
    /// <summary>
    /// Recursive flood fill that walks neighbouring cells of one mask, keeping anchor as the
    /// matching cell in the mask's own grid. It stops at the grid edge, at cells already visited,
    /// at cells not marked as mask, when the anchor leaves the mask's size, at mask cells with no
    /// bodies, and at a cell claimed by a different mask.
    /// </summary>
    private void ExpandFullZone(Vector2Int ID, Vector2Int anchor, Vector2Int offset, int rotation, MaskPreset maskPreset, HashSet<CardCell> processedCells) {
        ID += offset;
        if (!Utils.IsInside(ID, cells.Size())) {
            return;
        }
        var cell = cells[ID.x, ID.y];
        if (processedCells.Contains(cell)) {
            return;
        }
        // The cell is marked visited before the checks that follow, so a rejected cell is not
        // tried again in the same fill.
        processedCells.Add(cell);
        var cellPreset = cellPresets[ID.x, 8 - ID.y];
        if (!cellPreset.isMask) {
            return;
        }
        // Turns the step on the card back into mask-grid space through the mask's rotation and
        // flips its y.
        anchor += Utils.RotateCCW(offset, rotation) * new Vector2Int(1, -1);
        if (!Utils.IsInside(anchor, maskPreset.size)) {
            return;
        }
        var maskCellPreset = maskPreset.cellPresets[anchor.x, anchor.y];
        if(maskCellPreset.data == null || maskCellPreset.data.bodys.Count == 0) {
            return;
        }
        if (cellPreset.mask != null) {
            if(cellPreset.mask != maskPreset) {
                Debug.LogError(string.Format("Mask conflict at {0}", ID), this);
                return;
            }
        }

        var rotatedCellData = maskCellPreset.data.GetRotated(rotation);
        // The rotated copy is tagged with the mask, its anchor and rotation, which CombiledMask
        // later reads to place sprites.
        rotatedCellData.bodys.ForEach(bodyPart => {
            bodyPart.mask = maskPreset;
            bodyPart.maskAnchor = anchor;
            bodyPart.maskRotation = rotation;
        });
        if (cell.data == null) {
            cell.data = rotatedCellData;
        } else {
            // A cell reached by more than one mask collects the bodies of all of them.
            cell.data.bodys.AddRange(rotatedCellData.bodys);
        }

        ExpandFullZone(ID, anchor, new Vector2Int(1, 0), rotation, maskPreset, processedCells);
        ExpandFullZone(ID, anchor, new Vector2Int(-1, 0), rotation, maskPreset, processedCells);
        ExpandFullZone(ID, anchor, new Vector2Int(0, 1), rotation, maskPreset, processedCells);
        ExpandFullZone(ID, anchor, new Vector2Int(0, -1), rotation, maskPreset, processedCells);
    }
    private const string materialPath = "Assets/Shaders/CardEditor.mat";
    private static Material cardEditorMaterial;
    [SerializeField] private MaskPreset preset;
    [SerializeField] private Texture2D cardTexture;
    private int drawCount;
    public CardCellPreset[,] cellPresets;
    public void PrintToStage(StageCell[,] stageCells) {
        if(position == new Vector2Int(-1, -1)) {
            return;
        }
        // Assigns the field as well as testing it, since a Unity object converts to false when
        // missing.
        if (maskCard = GetComponent<MaskCard>()) {
            for (int i = 0; i < 5; i++) {
                for (int j = 0; j < 9; j++) {
                    // Cell (2, 4) is the card's center, so the offset is relative to it before
                    // rotating and adding position, e.g. cell (0, 0) at rotation 0 lands at
                    // position + (-2, -4) if RotateCW leaves it unchanged.
                    Vector2Int pos = Utils.RotateCW(new Vector2Int(i - 2, j - 4), rotation) + position;
                    var wearing = stageCells[pos.x, pos.y];
                    // Stage cells whose colour matches the mask have their hidden data made
                    // visible and lose their colour; all other covered cells lose their visible
                    // data.
                    if (wearing.color == maskCard.maskColor) {
                        wearing.data = wearing.hiddenData;
                        wearing.color = CellColor.None;
                        wearing.hiddenData = null;
                    } else {
                        wearing.data = null;
                    }
                }
            }
            return;
        }
        for (int i = 0; i < 5; i++) {
            for (int j = 0; j < 9; j++) {
                var cell = cells[i, j];
                Vector2Int pos = Utils.RotateCW(new Vector2Int(i - 2, j - 4), rotation) + position;
                var wearing = stageCells[pos.x, pos.y];
                wearing.bodyCard = this;
                if(cell.data == null) {
                    wearing.data = null;
                }else if (cell.color != CellColor.None) {
                    // Coloured cells are stored as hidden data with their colour, for a matching
                    // mask card to reveal later; uncoloured cells are visible at once.
                    wearing.hiddenData = cell.data.GetRotated(rotation);
                    wearing.color = cell.color;
                } else {
                    wearing.data = cell.data.GetRotated(rotation);
                }
            }
        }
    }

    private CardCellPreset DrawCell(Rect rect, CardCellPreset cell) {
        return cell;
    }

    /// <summary>
    /// Starts slightly below 0, the same value OnEnable resets it to, and is passed to the shaders
    /// as _DisapearProgress.
    /// </summary>
    public float disapearProgress = -0.1f;
}
public class CardCell
{
    public Vector2Int id;
    public CellData data;
    public CellColor color;
}
[System.Serializable]
public class CardCellPreset
{
    public Vector2Int ID;
    public bool isMask;
    public MaskPreset mask;
    public Vector2Int maskAnchor;
    public int maskRotation;
    public CellColor color;
}

[System.Serializable]
public class CellData {
    [System.NonSerialized]
    public StageCell cell;
    public List<CellBodyPart> bodys = new List<CellBodyPart>();
    /// <summary>
    /// Returns a new CellData with rotated copies of each body; the stage cell link is not copied.
    /// </summary>
    public CellData GetRotated(int rotation) {
        return new CellData {
            bodys = bodys.Select(x => x.GetRotated(rotation)).ToList()
        };
    }
}
[System.Serializable]
public class CellBodyPart {
    [System.NonSerialized]
    public CellData data;
    [System.NonSerialized]
    public StageBody stageBody;
    [System.NonSerialized]
    public MaskPreset mask;
    [System.NonSerialized]
    public Vector2Int maskAnchor;
    [System.NonSerialized]
    public int maskRotation;
    public List<CellEdgePart> edges = new List<CellEdgePart>();
    public List<CellLinePart> lines = new List<CellLinePart>();
    public CellBodyPart GetRotated(int rotation) {
        return new CellBodyPart {
            mask = mask,
            maskAnchor = maskAnchor,
            maskRotation = (maskRotation + rotation) % 4,
            edges = edges.Select(x => x.GetRotatedEdge(rotation)).ToList(),
            lines = lines.Select(x => x.GetRotatedLine(rotation)).ToList()
        };
    }
}
[System.Serializable]
public class CellEdgePart {
    [System.NonSerialized]
    public CellBodyPart bodyPart;
    [Range(0, 3)]
    public int edgeIndex;
    [Range(-1, 1)]
    public int start = -1;
    [Range(-1, 1)]
    public int end = 1;
    public bool IsOpposite(CellEdgePart other) {
        // True when the edges face each other (indices two apart) and their spans mirror. For
        // example, edge 0 from -1 to 1 and edge 2 from 1 to -1 match, and so do two spans that
        // both run from -1 to 1.
        return (edgeIndex + 2) % 4 == other.edgeIndex && ((start == -other.start && end == -other.end) || start == -other.end && end == -other.start);
    }
    public CellEdgePart GetRotatedEdge(int rotation) {
        return new CellEdgePart {
            edgeIndex = (edgeIndex + rotation) % 4,
            start = start,
            end = end
        };
    }
}
[System.Serializable]
public class CellLinePart {
    [System.NonSerialized]
    public CellBodyPart bodyPart;
    [System.NonSerialized]
    public StageLine stageLine;
    [System.NonSerialized]
    public Vector2 Abaked;
    [System.NonSerialized]
    public Vector2 Bbaked;
    [Range(0, 3)]
    public int AEdgeIndex;
    [Range(-1, 1)]
    public int APosition;
    [Range(0, 3)]
    public int BEdgeIndex;
    [Range(-1, 1)]
    public int BPosition;
    /// <summary>
    /// Endpoints lie half a unit off center: position -1, 0 or 1 gives x -0.5, 0 or 0.5 at y 0.5,
    /// which is then passed through Utils.RotateCW with the edge index.
    /// </summary>
    public Vector2 A => Utils.RotateCW(new Vector2(0.5f * APosition, 0.5f), AEdgeIndex);
    public Vector2 B => Utils.RotateCW(new Vector2(0.5f * BPosition, 0.5f), BEdgeIndex);
    public CellLinePart GetRotatedLine(int rotation) {
        return new CellLinePart {
            AEdgeIndex = (AEdgeIndex + rotation) % 4,
            APosition = APosition,
            BEdgeIndex = (BEdgeIndex + rotation) % 4,
            BPosition = BPosition
        };
    }
}
