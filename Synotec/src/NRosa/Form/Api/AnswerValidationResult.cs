namespace NRosa.Form.Api
{
    /// <summary>Result of answering or validating a question.</summary>
    public enum AnswerValidationResult
    {
        OK,
        NoError,
        Error,
        RequiredButEmpty,
        ConstraintViolated,
        RangeMin
    }
}
