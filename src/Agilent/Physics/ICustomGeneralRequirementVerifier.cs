/*
 * Declares a boolean check of a requirement against hardware types, hardware names, a family and
 * options.
 */
namespace Agilent.Physics
{
    public interface ICustomGeneralRequirementVerifier
    {
        bool CheckRequirements(GeneralRequirement requirementHandler, string[] hwMgrTypesAsStrings,
            string[] hwNamesAsStrings, string family, string[] options);
    }
}
