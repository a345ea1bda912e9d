namespace welreTix.netcore.Data
{
    /// <summary>
    /// Kind of ticket comment.
    /// </summary>
    public enum CommentType
    {
        Text,
        System
    }
}
