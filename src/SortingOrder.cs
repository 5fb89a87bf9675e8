/*
 * Runs in both edit and play mode and copies the sprite's sorting order into the shader property
 * _SortingOrder each frame, scaled by 0.01, so order 250 becomes 2.5. It reads the existing
 * property block first so that other values in it are kept.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer)), ExecuteAlways]
public class SortingOrder : MonoBehaviour
{
    private SpriteRenderer spriteRenderer;
    private MaterialPropertyBlock mpb;

    private void OnEnable()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        mpb = new();
    }

    private void Update()
    {
        spriteRenderer.GetPropertyBlock(mpb);
        mpb.SetFloat("_SortingOrder", spriteRenderer.sortingOrder * 0.01f);
        spriteRenderer.SetPropertyBlock(mpb);
    }
}
