using System.Collections.Generic;

/// <summary>
/// One technology of the research tree, read from the "technologies" list of research.json.
/// </summary>
public class TechnologyDescription
{
    public string name;
    public int crystalCost;
    public int scrollCost;

    /// <summary>
    /// Technologies that must be researched before this one.
    /// </summary>
    public List<string> predecessors = new List<string>();

    /// <summary>
    /// Column and row in the research tree.
    /// </summary>
    public int locationX;
    public int locationY;

    /// <summary>
    /// Filled in by ResearchManager with the list of things this technology unlocks.
    /// </summary>
    public string unlockedStuffDescription;

    /// <summary>
    /// Crystal and Scroll are the research resources; any other resource costs nothing.
    /// </summary>
    public int GetCost( Resource resource )
    {
        switch( resource )
        {
            case Resource.Crystal:
                return crystalCost;
            case Resource.Scroll:
                return scrollCost;
            default:
                return 0;
        }
    }

    public float TotalCost()
    {
        return crystalCost + scrollCost;
    }

    public string GetNameInGame()
    {
        return Localization.GetText( "tech_" + name );
    }
}
