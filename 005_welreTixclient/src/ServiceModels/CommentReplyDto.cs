/*
 * Plain data holder for a comment reply: its text, the author's Guid and name, and the parent
 * comment's Guid.
 */
using welreTix.client.ServiceModels.Abstractions;
using System;

namespace welreTix.client.ServiceModels
{
	public class CommentReplyDto
	{
		public string Content { get; set; }
		public Guid UserId { get; set; }
		public string Username { get; set; }
		public Guid ParentCommentId { get; set; }
	}
}
