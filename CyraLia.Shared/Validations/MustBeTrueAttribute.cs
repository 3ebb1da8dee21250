using System.ComponentModel.DataAnnotations;

namespace CyraLia.Shared.Validations
{
    /// <summary>
    /// Valid only when the value is true, as for a box that must be checked.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public class MustBeTrueAttribute : ValidationAttribute
    {
        public override bool IsValid(object value) => value is true;
    }
}
