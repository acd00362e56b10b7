/*
 * Declares a requirement-string check against candidates and prefixes that returns indices by
 * reference.
 */
namespace Agilent.Physics
{
    public interface ICustomLogicalHardwareRequirementVerifier
    {
        bool Verify(string requires, string[] againstArr, string[] prefixes, ref int[] indices);
    }
}
