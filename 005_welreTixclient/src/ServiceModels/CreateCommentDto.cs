/*
 * Fields for creating a comment: the text, the author's Guid and name, the Guid it refers to, and
 * a CommentRestriction value held as ViewRestriction.
 */
using welreTix.client.ServiceModels.Abstractions;
using System;

namespace welreTix.client.ServiceModels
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
