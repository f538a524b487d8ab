using System;

namespace NRosa.Core.Model.Data
{
    /// <summary>
    /// A raw text value as read from saved XML, before it is cast to the type of its bind.
    /// </summary>
    public class UncastData : IAnswerData
    {
        public UncastData() { }
        public UncastData(string value) { Value = value; }

        public object Value { get; set; }

        public string GetDisplayText() => Value as string;

        public object UnPack() => Value;

        public IAnswerData Clone() => new UncastData(Value as string);

        public UncastData Uncast() => this;

        public IAnswerData Cast(UncastData data) => new UncastData(data.Value as string);
    }
}
