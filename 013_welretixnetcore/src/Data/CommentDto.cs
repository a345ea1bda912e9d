/*
 * Holds one comment with its id, text, time, author, the item it refers to, its parent comment,
 * its type and its view restriction.
 */
using System;
using Newtonsoft.Json;

namespace welreTix.netcore.Data
{
    public class CommentDto
    {
        private bool MessengerSet = false;

        /// <summary>
        /// Content starts as an empty string, so it reads as non-null until something sets it to
        /// null.
        /// </summary>
        public Guid CommentId { get; set; } = Guid.Empty;
        public string Content { get; set; } = "";

        public DateTimeOffset TimeStamp { get; set; }

        public Guid UserId { get; set; }

        public string Username { get; set; }

        public Guid ReferenceId { get; set; }

        internal Guid _baseCommentID = Guid.Empty;

        private string _content;
        private DateTimeOffset _timeStamp;
        private string _username;

        private Guid _parentCommentId;

        private CommentRestriction _viewRestriction;
        /// <summary>
        /// ParentCommentId and ViewRestriction are backed by private fields but add no logic, so
        /// they behave like the auto-properties around them.
        /// </summary>
        public Guid ParentCommentId 
        { 
            get
            {
                return _parentCommentId;
            }
            set
            {
                _parentCommentId = value;
            }
        }

        public CommentType CommentType { get; set; }

        public CommentRestriction ViewRestriction
        { 
            get
            {
                return _viewRestriction;
            }
            set
            {
                _viewRestriction = value;
            }
        }
    }
}
