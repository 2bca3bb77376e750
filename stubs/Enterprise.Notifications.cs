// Replacement for the product's notification template library: only the members this component calls.
using System.Text.RegularExpressions;

namespace Enterprise.Notifications.Transformation
{
    public interface ITemplateTransformer
    {
        string Transform(string template, object entityProvider);
    }

    /// <summary>
    /// Replaces each %Name% in the template with the entity provider's property of that name; an
    /// unknown name stays as it is.
    /// </summary>
    public sealed class TemplateTransformer : ITemplateTransformer
    {
        public string Transform(string template, object entityProvider) =>
            Regex.Replace(template, "%(\\w+)%", match =>
            {
                var property = entityProvider.GetType().GetProperty(match.Groups[1].Value);
                return property == null ? match.Value : property.GetValue(entityProvider)?.ToString() ?? string.Empty;
            });
    }
}
