/*
 * Declares OAuthModel, a class with no members or JSON mappings.
 */
using Newtonsoft.Json;

namespace Ixletra.Models
{
    public class OAuthModel
    {
    }
}
