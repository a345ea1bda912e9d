/*
 * Subclasses add a Url to TaskEventDto and to DeploymentMappingDto. BSIReturnElement is a return
 * shape made of a code, an optional element describing a module run, and an optional trace.
 */
using System;

namespace welreTix.netcore.Data
{
    public class TaskEventDtoFrom : TaskEventDto
    {
        public string Url { get; set; }
    }

    public class BSIReturnElement
    {
        public int ReturnCode { get; set; }
        public BSIElement? ReturnString { get; set; }
        public string[]? ReturnTrace { get; set; }
    };

    public class BSIElement
    {
        public string? Version { get; set; }
        public string? Module { get; set; }
        public string? Id { get; set; }
        public string? Type { get; set; }
        public string? Name { get; set; }
        public string? ExecutionDateTime { get; set; }
    };

    public class DeploymentMappingDtoExtern : DeploymentMappingDto
    {
        public string Url { get; set; }
    }
}
