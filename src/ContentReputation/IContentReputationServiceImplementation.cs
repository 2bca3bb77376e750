namespace BusinessRules.Antispam.ContentReputation
{
    /// <summary>
    /// Marks the component's own implementation of the content reputation service.
    /// </summary>
    public interface IContentReputationServiceImplementation
    {
    }
}
