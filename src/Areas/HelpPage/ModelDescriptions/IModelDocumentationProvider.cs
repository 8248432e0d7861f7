using System;
using System.Reflection;

namespace CommunityBackend.Areas.HelpPage.ModelDescriptions
{
    /// <summary>
    /// Represents a documentation provider capable of supplying documentation for model descriptions.
    /// </summary>
    public interface IModelDocumentationProvider
    {
        /// <summary>
        /// Gets the documentation for a specified model member.
        /// </summary>
        /// <param name="member">The member for which documentation should be retrieved.</param>
        /// <returns>The member documentation.</returns>
        string GetDocumentation(MemberInfo member);

        /// <summary>
        /// Gets the documentation for a specified model type.
        /// </summary>
        /// <param name="type">The type for which documentation should be retrieved.</param>
        /// <returns>The model documentation.</returns>
        string GetDocumentation(Type type);
    }
}
