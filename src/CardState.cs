/// <summary>
/// Four card states; GameScene gives Stage one edge colour per state.
/// </summary>
public enum CardState
{
    Common,
    Hover,
    Pressed,
    Drag
}
