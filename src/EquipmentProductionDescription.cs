/// <summary>
/// How a piece of equipment is made: the production fields plus the furniture (workshop) that
/// makes it. Read from the equipment's "productionDescriptions".
/// </summary>
public class EquipmentProductionDescription : ProductionDescription
{
    public string productionFurniture;
}
