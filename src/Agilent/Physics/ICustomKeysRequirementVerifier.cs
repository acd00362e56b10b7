/*
 * Declares a yes/no check of board names against assembly names.
 */
namespace Agilent.Physics
{
    public interface ICustomKeysRequirementVerifier
    {
        bool CheckBoards(string[] boards, string[] assemblies);
    }
}
