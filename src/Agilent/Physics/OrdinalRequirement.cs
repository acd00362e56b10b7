namespace Agilent.Physics
{
	using System;

	/// <summary>
	/// Check if the number of boards in the chassis is according to the Hwnames entry in the SchemaFile
	///</summary>
    public class OrdinalRequirement : ICustomGeneralRequirementVerifier
    {
        /// <summary>
        /// Every matched hardware name must appear exactly this many times. Having more boards
        /// fails, and so does having fewer.
        /// </summary>
        int m_Count;

        System.Text.RegularExpressions.Regex m_BoardNameSuffixRegex = new System.Text.RegularExpressions.Regex(@"^(?<prefix>\w+)_(?<suffix>\w+)");

        /// <summary>
        /// Constructor to intialize and assign count
        /// </summary>
        public OrdinalRequirement(int countIn)
        {
            m_Count = countIn;
        }

        /// <summary>
        /// Checks whether the chassis holds the required number of each matched board
        /// </summary>
        public bool CheckRequirements(GeneralRequirement requirementHandler, string[] hwMgrTypesAsStrings, string[] hwNamesAsStrings, string family, string[] options)
        {
            // Passing false skips the custom handler and runs the plain Requires evaluation, which
            // fills MatchedHardwareNames.
            requirementHandler.CheckRequirements(hwMgrTypesAsStrings, hwNamesAsStrings, family, options, false);

            if (requirementHandler.IsValid())
            {
                foreach (string reqBoard in requirementHandler.MatchedHardwareNames)
                {
                    int countBoards = 0;
                    foreach (string boardName in hwNamesAsStrings)
                    {
                        // The greedy prefix ends at the last underscore, so "RF_A_B" gives prefix
                        // "RF_A". A name without an underscore is never counted. The prefix
                        // comparison is exact and case-sensitive.
                        var m = m_BoardNameSuffixRegex.Match(boardName);
                        if (m.Success && m.Result("${prefix}").Equals(reqBoard))
                        {
                            countBoards += 1;
                        }
                    }

                    if (countBoards != m_Count)
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }
    }
}
