/*
 * Carries a single free-form Purpose string as a view model.
 */
using System.Web;

namespace CommunityBackend.Models
{
    public class FactorViewModel
    {
        public string Purpose { get; set; }
    }
}
