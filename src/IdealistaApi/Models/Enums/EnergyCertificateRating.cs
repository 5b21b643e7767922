/*
 * Energy classes A to G. A has the underlying value 0, so it is the default.
 */
namespace IdealistaApi.Models.Enums
{
    public enum EnergyCertificateRating
    {
        A, B, C, D, E, F, G
    }
}
