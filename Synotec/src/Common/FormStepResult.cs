/*
 * Serializable record of one completed form step. It holds the result and next step, server ticks,
 * position, days, display text and icon, the acting user, the user the step went to, and task and
 * template ids. A later group adds the optional override, target group and users, reassignment and
 * completion-place text.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Synotec.Common
{
    [DataContract]
    public class FormStepResult
    {
        [DataMember]
        public string StepName { get; set; }
        [DataMember]
        public string NextStep { get; set; }
        [DataMember]
        public string Result { get; set; }
        [DataMember]
        public long ServerTicks { get; set; }
        [DataMember]
        public double Latitude { get; set; }
        [DataMember]
        public double Longitude { get; set; }
        [DataMember]
        public double Days { get; set; }
        [DataMember]
        public string Desc { get; set; }
        [DataMember]
        public string Info { get; set; }
        [DataMember]
        public string Icon { get; set; }
        /// <summary>
        /// These non-nullable Guids read as Guid.Empty when unset, unlike TargetGroup and
        /// IsOverride, which can be null.
        /// </summary>
        [DataMember]
        public Guid UserApiId { get; set; }
        [DataMember]
        public string UserFirstName { get; set; }
        [DataMember]
        public string UserLastName { get; set; }
        [DataMember]
        public string UserEmail { get; set; }
        [DataMember]
        public Guid ToUserApiId { get; set; }
        [DataMember]
        public string ToUserFirstName { get; set; }
        [DataMember]
        public string ToUserLastName { get; set; }
        [DataMember]
        public string ToUserEmail { get; set; }
        [DataMember]
        public Guid TaskId { get; set; }
        [DataMember]
        public Guid TemplateId { get; set; }


        [DataMember]
        public bool? IsOverride { get; set; }
        [DataMember]
        public Guid? TargetGroup { get; set; }
        /// <summary>
        /// Stays null when no target users were set, because nothing here creates the list.
        /// </summary>
        [DataMember]
        public List<Guid> TargetUsers { get; set; }

        [DataMember]
        public string ReassignTo { get; set; }

        [DataMember]
        public string CompleteAtLot { get; set; }

        [DataMember]
        public string CompleteAtText { get; set; }

        [DataMember]
        public string CompleteAtCountry { get; set; }
    }
}
