/*
 * Result of the engine's competency queries, holding one Grade per assessed area. ToString writes
 * one "area: Grade" line per area, and each line ends with a newline.
 */
using UnityEngine;

namespace Adapt
{
    public class PlayerCompetency
    {
        public enum Grade
        {
    		Poor,
    		Satisfactory,
    		Excellent
    	}
    	
		public Grade communication;
		public Grade cultureAwareness;
		public Grade genderAwareness;

        private string GradeToString(Grade g)
		{
            switch(g)
			{
				case Grade.Poor:
					return "Poor";

				case Grade.Satisfactory:
					return "Satisfactory";
				
				case Grade.Excellent:
					return "Excellent";
				
				// Reached only for a Grade cast from an integer outside the three defined values.
				default:
					UnityEngine.Debug.LogError("Couldn't match Grade to value");
					return "ERROR";
			}
		}

		public override string ToString()
		{
			string returnString = string.Empty;
			returnString += "communication: " + GradeToString(communication) + "\n";
			returnString += "cultureAwareness: " + GradeToString(cultureAwareness) + "\n";
			returnString += "genderAwareness: " + GradeToString(genderAwareness) + "\n";

			return returnString;
		}
    }
}
