namespace Common.DragDrop
{
    /// <summary>
    /// What a drop target is told about a drag in progress.
    /// </summary>
    public interface IDropInfo
    {
    }
}
