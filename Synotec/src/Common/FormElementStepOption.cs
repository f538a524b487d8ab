/*
 * Options for one form step, such as next step, result, target, reassignment and completion place,
 * with a template id and an override flag. Days and coordinates are text here, while
 * FormStepResult holds them as doubles. ReassignToGroup and TemplateId cannot be null, unlike
 * IsOverride.
 */
using System;

namespace Synotec.Common
{
    public class FormElementStepOption
    {
        public string NextStep { get; set; }
        public string Result { get; set; }
        public string Target { get; set; }
        public string Days { get; set; }
        public string Desc { get; set; }
        public string Info { get; set; }
        public string Icon { get; set; }
        public string ReassignTo { get; set; }
        public bool CompleteAt { get; set; }
        public string CompleteAtLat { get; set; }
        public string CompleteAtLon { get; set; }
        public string CompleteAtText { get; set; }
        public string CompleteAtLot { get; set; }
        public string CompleteAtCountry { get; set; }
        public Guid ReassignToGroup { get; set; }
        public Guid TemplateId { get; set; }
        public bool? IsOverride { get; set; }
    }
}
