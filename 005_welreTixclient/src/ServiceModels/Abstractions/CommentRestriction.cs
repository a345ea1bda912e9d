namespace welreTix.client.ServiceModels.Abstractions
{
    /// <summary>
    /// Who may read a comment.
    /// </summary>
    public enum CommentRestriction
    {
        Public,
        Internal
    }
}
