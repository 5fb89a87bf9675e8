/// <summary>
/// A coloured card cell hides its data until a MaskCard of the same colour covers it.
/// </summary>
public enum CellColor
{
    None,
    Red,
    Green,
    Blue
}
