/*
 * Pairs a file id with a yes-or-no answer.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class FileQuestionAnswer
    {
        public Guid FileId { get; set; }

        public bool Answer { get; set; }
    }
}
