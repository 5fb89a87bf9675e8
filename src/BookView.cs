/*
 * Keeps one save record per mask preset listed in the inspector and shows one of them at a time as
 * a book page with number, title, inspiration text and sprite. Awake builds the saves and the
 * lookup map, then draws the first page; UpgradeSave raises a record's level and redraws.
 * MoveNext, Open and Close each start a half-second fade coroutine through DoFor. They share the
 * canMoveNext flag, so a call made while another fade is running is ignored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

public class BookView : MonoBehaviour
{
    /// <summary>
    /// Can hold a value outside the list range between MoveNext adding a step and RefreshData
    /// wrapping it.
    /// </summary>
    public int currentIndex;
    public static BookView instance {
        get; private set;
    }
    /// <summary>
    /// Maps each preset to the same MaskSave objects held in maskSaves, so upgrading through the
    /// map changes the page that RefreshData reads.
    /// </summary>
    public Dictionary<MaskPreset, MaskSave> maskSaveMap = new Dictionary<MaskPreset, MaskSave>();
    private List<MaskSave> maskSaves = new List<MaskSave>();

    [SerializeField] private CanvasGroup main;
    [SerializeField] private CanvasGroup content;
    [SerializeField] private Text numberLabel;
    [SerializeField] private Text titleLabel;
    [SerializeField] private Text inspirationLabel;
    [SerializeField] private Image sprite;
    [SerializeField] private List<MaskPreset> maskPresets = new List<MaskPreset>();
    [SerializeField] private Sprite defaultSprite;
    private bool canMoveNext = true;

    private void Awake() {
        instance = this;
        // Saves follow the inspector order of maskPresets and all start at the enum's default
        // level.
        maskSaves = maskPresets.Select(x => new MaskSave {
            mask = x
        }).ToList();
        // ToDictionary throws if the same preset appears twice in maskPresets.
        maskSaveMap = maskSaves.ToDictionary(x => x.mask, x => x);
        RefreshData();
    }

    public void UpgradeSave(MaskPreset mask, StageBodyLevel level) {
        // Throws KeyNotFoundException for a mask that is not in maskPresets.
        var maskSave = maskSaveMap[mask];
        // Compares the levels as integers and keeps the larger, so a save never drops back to a
        // lower level.
        maskSave.level = (StageBodyLevel)(Mathf.Max((int)maskSave.level, (int)level));
        RefreshData();
    }

    public void MoveNext(int step) {
        // Ignored while any fade is still running.
        if(!canMoveNext) {
            return;
        }
        StartCoroutine(MoveNextCoroutine(step));
    }
    public void Close() {
        if(!canMoveNext) {
            return;
        }
        StartCoroutine(CloseCoroutine());
    }
    public void Open() {
        if(!canMoveNext) {
            return;
        }
        StartCoroutine(OpenCoroutine());
    }
    private IEnumerator CloseCoroutine() {
        canMoveNext = false;
        // Input is cut off before the fade starts, while OpenCoroutine below turns it back on at
        // once, so the panel can be clicked while it fades in.
        main.interactable = false;
        main.blocksRaycasts = false;
        yield return new DoFor(0.5f, (t) => {
            main.alpha = 1 - t;
        });
        canMoveNext = true;
    }
    private IEnumerator OpenCoroutine() {
        canMoveNext = false;
        main.interactable = true;
        main.blocksRaycasts = true;
        yield return new DoFor(0.5f, (t) => {
            main.alpha = t;
        });
        canMoveNext = true;
    }

    private void RefreshData() {
        // Wraps a step of one lap in either direction, e.g. with 3 saves, index 0 moved by -1
        // gives (-1 + 3) % 3 = 2.
        currentIndex = (currentIndex + maskSaves.Count) % maskSaves.Count;
        var save = maskSaves[currentIndex];
        var preset = save.mask;
        numberLabel.text = string.Format("{0}/{1}", currentIndex + 1, maskSaves.Count);
        // Title shows from EyeMatched up and inspiration only at Complete, going by the enum's
        // order.
        titleLabel.text = save.level > StageBodyLevel.Available ? preset.title : "???";
        inspirationLabel.text = save.level > StageBodyLevel.EyeMatched ? preset.inspiration : "????";
        // Rejected shows the default sprite, the two middle levels show the line drawing and
        // Complete shows the full art; any other level throws.
        sprite.sprite = save.level switch {
            StageBodyLevel.Rejected => defaultSprite,
            StageBodyLevel.Available => preset.lineSprite,
            StageBodyLevel.EyeMatched => preset.lineSprite,
            StageBodyLevel.Complete => preset.fullSprite,
            _ => throw new System.Exception(string.Format("Invalid stage body level {0}", save.level))
        };
        sprite.SetNativeSize();
    }

    private IEnumerator MoveNextCoroutine(int step) {
        canMoveNext = false;
        yield return new DoFor(0.5f, (t) => {
            content.alpha = 1 - t;
        });
        // The index changes only after the content has fully faded out, so the old page is never
        // visibly replaced.
        currentIndex += step;
        RefreshData();
        yield return new DoFor(0.5f, (t) => {
            content.alpha = t;
        });
        canMoveNext = true;
    }
}

public class MaskSave
{
    public MaskPreset mask;
    public StageBodyLevel level;
}
