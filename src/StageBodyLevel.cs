/// <summary>
/// Ordered by value: BookView and MaskFinishView compare levels, and a save only rises.
/// </summary>
public enum StageBodyLevel
{
    /// <summary>
    /// An open body, still being built; Stage filters it out.
    /// </summary>
    Drafting = -1,
    Rejected = 0,
    Available = 1,
    EyeMatched = 2,
    Complete = 3
}
