/*
 * Shows one mask piece in a UI Image using its own copy of sharedMaterial, so the _ID and
 * _SpriteSize values pushed by RefreshMaterial affect only this piece. RefreshMaterial needs Awake
 * to have created that copy first.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class MaskPart : MonoBehaviour
{
    public Vector2Int ID;
    public Sprite sprite = null;
    public Vector2Int spriteSize;
    public Color color;

    [SerializeField]
    private Material sharedMaterial;

    private Image image;
    private Material tempMaterial;

    private void Awake()
    {
        image = GetComponent<Image>();

        tempMaterial = new(sharedMaterial);

        image.material = tempMaterial;
    }

    public void RefreshMaterial()
    {
        image.sprite = sprite;
        image.color = color;
        tempMaterial.SetVector("_ID", (Vector2)ID);
        tempMaterial.SetVector("_SpriteSize", (Vector2)spriteSize);
    }
}
