/*
 * Shows a stage body as a set of pooled mask-piece objects, one for each body part, laid on the
 * stage cells where the parts lie. Trim grows or shrinks the active list from a stack of hidden
 * parts, and the two Set methods then fill in each part's sprite, grid ID, colour, position and
 * rotation. In line mode every part uses the line sprite; otherwise parts of the body's final mask
 * get the full sprite.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CombiledMask : MonoBehaviour
{
    [SerializeField] private MaskPart prefab;
    private List<MaskPart> activeParts = new List<MaskPart>();
    private Stack<MaskPart> pool = new Stack<MaskPart>();
    [SerializeField] private bool isLine;
    public Color color;
    public Color lineColor;
    private MaskPart part;
    private CellBodyPart bodyPart;
    /// <summary>
    /// Reuses pooled parts before creating new ones, and hides surplus parts from the end of the
    /// list so their order stays stable.
    /// </summary>
    private void Trim(int count) {
        while (activeParts.Count < count) {
            if (!pool.TryPop(out part)) {
                part = Instantiate(prefab, transform);
            }
            activeParts.Add(part);
            part.gameObject.SetActive(true);
        }
        while (activeParts.Count > count) {
            part = activeParts[activeParts.Count - 1];
            part.gameObject.SetActive(false);
            activeParts.RemoveAt(activeParts.Count - 1);
            pool.Push(part);
        }
    }
    public void SetMaskBody(StageBody body) {
        var bodyParts = body.bodyParts.ToList();
        transform.position = body.rect.center;
        int length = bodyParts.Count;
        Trim(length);
        var finalMask = body.finalMask;
        for(int i = 0; i < length; i++) {
            part = activeParts[i];
            bodyPart = bodyParts[i];
            part.ID = bodyPart.maskAnchor;
            // Flips the row to the sprite's bottom-up order: size.y 9 and anchor row 2 give ID row
            // 6.
            part.ID.y = bodyPart.mask.size.y - part.ID.y - 1;

            part.sprite = isLine ? bodyPart.mask.lineSprite : bodyPart.mask == finalMask ? finalMask.fullSprite : bodyPart.mask.lineSprite;
            part.spriteSize = bodyPart.mask.size;
            // Outside line mode, pieces of other masks are drawn in the line colour so that only
            // the final mask shows in full colour.
            part.color = isLine ? lineColor : bodyPart.mask == finalMask ? color : lineColor;
            part.transform.position = Stage.instance.GetCellPosition(bodyPart.data.cell.ID).center;
            part.transform.localEulerAngles = new Vector3(0, 0, bodyPart.maskRotation * -90);
            part.RefreshMaterial();
            // Each part moves to the front of the sibling list, so the last body part ends up
            // first among the siblings.
            part.transform.SetAsFirstSibling();
        }
    }

    public void SetMultipleMaskBody(IEnumerable<StageBody> bodies) {
        var tuples = bodies.SelectMany(x => x.bodyParts.Select(y => (x, y))).ToList();
        // The whole group is centred on the first body's rect.
        transform.position = tuples[0].x.rect.center;
        int length = tuples.Count;
        Trim(length);
        for(int i = 0; i < length; i++) {
            part = activeParts[i];
            bodyPart = tuples[i].y;
            var finalMask = tuples[i].x.finalMask;
            part.ID = bodyPart.maskAnchor;
            part.ID.y = bodyPart.mask.size.y - part.ID.y - 1;
            part.sprite = isLine ? bodyPart.mask.lineSprite : bodyPart.mask == finalMask ? finalMask.fullSprite : bodyPart.mask.lineSprite;
            part.spriteSize = bodyPart.mask.size;
            // Unlike SetMaskBody, every part here uses the single fill colour.
            part.color = color;
            part.transform.position = Stage.instance.GetCellPosition(bodyPart.data.cell.ID).center;
            part.transform.localEulerAngles = new Vector3(0, 0, bodyPart.maskRotation * -90);
            part.RefreshMaterial();
        }
    }
    
}
