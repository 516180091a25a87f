using System.Collections.Generic;

/// <summary>
/// The root of foliage.json: { "foliage": [ ... ] }.
/// </summary>
public class FoliageDescriptions
{
    public List<FoliageDescription> foliage;
}
