/*
 * Extends RequiredTechDescription with in-game description text and resource costs.
 */
using System.Collections.Generic;

public interface BuildDescription : RequiredTechDescription
{
	string GetDescriptionInGame();

	IEnumerable<ResourceCost> GetResourceCosts();
}
