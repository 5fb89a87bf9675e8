/*
 * Gives a world-space sprite button that eases its tint toward a hover color under the mouse and
 * opens the book view when clicked. Hover and click are ignored until Stage reports the game has
 * started.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class BookViewButton : MonoBehaviour
{
    private SpriteRenderer spriteRenderer;
    private CardState state;
    private Color edgeColor;
    private void Awake() {
        spriteRenderer = GetComponent<SpriteRenderer>();
        edgeColor = Stage.EdgeColor_Common;
    }

    private void Update() {
        // With a factor of deltaTime * 10, each frame closes about a tenth of the remaining gap at
        // 60 fps, which gives a smooth fade instead of a jump.
        edgeColor = Color.Lerp(edgeColor, state == CardState.Hover ? Stage.EdgeColor_Hover : Stage.EdgeColor_Common, Time.deltaTime * 10);
        spriteRenderer.color = edgeColor;
    }

    void OnMouseEnter() {
        if(!Stage.instance.gameStarted) {
            return;
        }
        state = CardState.Hover;
    }
    void OnMouseExit() {
        if(!Stage.instance.gameStarted) {
            return;
        }
        state = CardState.Common;
    }
    void OnMouseDown() {
        if(!Stage.instance.gameStarted) {
            return;
        }
        BookView.instance.Open();
    }
}
