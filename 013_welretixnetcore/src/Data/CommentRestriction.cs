namespace welreTix.netcore.Data
{
    /// <summary>
    /// Who may read a comment.
    /// </summary>
    public enum CommentRestriction
    {
        None,
        Internal
    }
}
