/*
 * Tells whether content reputation is currently enabled.
 */
namespace BusinessRules.Antispam.ContentReputation
{
    public interface IContentReputationSwitcher
    {
        bool IsContentReputationEnabled { get; }
    }
}
