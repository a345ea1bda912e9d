/*
 * Input for creating a comment; it lacks the id, timestamp, parent and type that CommentDto
 * carries.
 */
using System;

namespace welreTix.netcore.Data
{
    public class CreateCommentDto
    {
        public string Content { get; set; }

        public Guid UserId { get; set; }

        public string Username { get; set; }

        public Guid ReferenceId { get; set; }

        public CommentRestriction ViewRestriction { get; set; }
    }
}
