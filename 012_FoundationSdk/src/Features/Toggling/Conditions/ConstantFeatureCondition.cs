namespace Foundation.Sdk.Features.Toggling.Conditions
{
    /// <summary>
    /// `<see cref="ConstantFeatureCondition"/>` determines constant feature state.
    /// </summary>
    public sealed class ConstantFeatureCondition : IFeatureCondition
    {
        /// <summary>
        /// Initializes a new instance of the `<see cref="ConstantFeatureCondition"/>` class.
        /// </summary>
        /// <param name="value">
        /// Gets `<see cref="Feature"/>` state.
        /// </param>
        public ConstantFeatureCondition(bool value)
        {
            // Resolved as is, without consulting any external source.
            Value = value;
        }
        
        /// <summary>
        /// Gets `<see cref="Feature"/>` state.
        /// </summary>
        public bool Value { get; }
    }
}
