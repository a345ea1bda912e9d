/*
 * Answers for one id whether it is OK, with a long part number.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class FileAnswerModel
    {
        public Guid Id { get; set; }

        public bool IsOk { get; set; }

        public long Part { get; set; }
    }
}
