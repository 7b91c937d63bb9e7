namespace NestedFadeGroup
{
    /// <summary>
    /// The plain fade group: it holds an alpha for the groups inside it.
    /// </summary>
    public class NestedFadeGroup : NestedFadeGroupBase
    {
    }
}
