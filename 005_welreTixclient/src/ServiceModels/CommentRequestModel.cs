/*
 * Paging and sort options for a comment query on one task; when left unset, Count is 0, Offset is
 * 0 and DescendingSort is false.
 */
using System;
namespace welreTix.client.ServiceModels
{
	public class CommentRequestModel
	{
		public Guid TaskId { get; set; }

		public bool DescendingSort { get; set; } = false;

		public int Count { get; set; }

		public int Offset { get; set; } = 0;
	}
}
