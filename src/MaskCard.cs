/*
 * Marks a card as a mask card and passes its mask texture to the sprite shader every frame, in the
 * editor as well as in play. Card.PrintToStage checks maskColor to decide which covered stage
 * cells to reveal.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
[ExecuteAlways]
public class MaskCard : MonoBehaviour
{
    public Texture2D maskTexture;
    public CellColor maskColor;
    private SpriteRenderer spriteRenderer;
    private MaterialPropertyBlock mpb;

    private void OnEnable() {
        spriteRenderer = GetComponent<SpriteRenderer>();
        mpb = new MaterialPropertyBlock();
    }
    void Update() {
        spriteRenderer.GetPropertyBlock(mpb);
        // With no texture, the block is written back unchanged and keeps any texture set earlier.
        if(maskTexture != null) {
            mpb.SetTexture("_MaskTexture", maskTexture);
        }
        spriteRenderer.SetPropertyBlock(mpb);
    }
}
