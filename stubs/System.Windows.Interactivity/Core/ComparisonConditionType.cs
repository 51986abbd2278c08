// Stand-in for Blend's ComparisonConditionType: how a DataTrigger compares its binding with its value.
namespace Microsoft.Expression.Interactivity.Core
{
    public enum ComparisonConditionType
    {
        Equal,
        NotEqual,
        LessThan,
        LessThanOrEqual,
        GreaterThan,
        GreaterThanOrEqual
    }
}
