namespace IxleRel.Enums
{
    /// <summary>
    /// Values of SqV_VariableType, as QueryVariableModel.VariableType names them.
    /// </summary>
    public enum QueryParameterType
    {
        String = 1,
        Boolean = 2,
        Int = 3,
        Money = 4,
        DateTime = 5
    }
}
