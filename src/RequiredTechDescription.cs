/*
 * Named item that lists the technology names it requires.
 */
using System.Collections.Generic;

public interface RequiredTechDescription
{
	IEnumerable<string> GetRequiredTech();

	string GetDisplayName();
}
