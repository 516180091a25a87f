using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One product of a workshop, read from the "productionDescriptions" of a production module: what
/// comes out, how long a batch takes and what it costs. It also holds the player's order for it
/// (mode and number), which is saved with the workshop.
/// </summary>
[Serializable]
public class ProductionDescription
{
    /// <summary>
    /// Resource name, equipment name, or ProductionModule.scienceOutputCrystal/Scroll.
    /// </summary>
    public string output;
    public int outputCount = 1;
    /// <summary>
    /// Seconds of work a batch takes at normal work speed.
    /// </summary>
    public float productionTime = 1f;
    /// <summary>
    /// Resource names and amounts paid per batch, index by index.
    /// </summary>
    public string[] costResources = new string[0];
    public int[] costCounts = new int[0];
    public bool isEquipment;

    private ProductionMode productionMode = ProductionMode.Produce;
    private int productionNumber;

    public ProductionDescription()
    {
    }

    /// <summary>
    /// The production entry of a piece of equipment, for a workshop that can make it.
    /// </summary>
    public ProductionDescription( EquipmentProductionDescription equipmentProduction, string equipmentName )
    {
        this.output = equipmentName;
        this.outputCount = equipmentProduction.outputCount;
        this.productionTime = equipmentProduction.productionTime;
        this.costResources = equipmentProduction.costResources;
        this.costCounts = equipmentProduction.costCounts;
        this.isEquipment = true;
    }

    public IEnumerable<ResourceCost> GetCosts()
    {
        for( int i = 0; i < costResources.Length; i++ )
        {
            yield return new ResourceCost( GameState.GetResourceByString( costResources[i] ), costCounts[i] );
        }
    }

    public bool HasEnoughResources()
    {
        return GetCosts().All( x => GameState.Instance.GetResource( x.resource ) >= x.cost );
    }

    public void PayResources()
    {
        foreach( ResourceCost cost in GetCosts() )
        {
            GameState.Instance.AddResource( cost.resource, -cost.cost );
        }
    }

    /// <summary>
    /// Produce: while items are still ordered. ProduceInfinite: always. KeepInStock: while the
    /// stock is below the production number.
    /// </summary>
    public bool ShouldProduce()
    {
        switch( productionMode )
        {
            case ProductionMode.Produce:
                return productionNumber > 0;
            case ProductionMode.KeepInStock:
                return GetStock() < productionNumber;
            default:
                return true;
        }
    }

    private int GetStock()
    {
        if( isEquipment )
        {
            return GameState.Instance.GetEquipment( output );
        }
        return GameState.Instance.GetResource( GetOutputResource() );
    }

    private Resource GetOutputResource()
    {
        if( output == ProductionModule.scienceOutputCrystal )
        {
            return Resource.Crystal;
        }
        if( output == ProductionModule.scienceOutputScroll )
        {
            return Resource.Scroll;
        }
        return GameState.GetResourceByString( output );
    }

    public ProductionMode GetProductionMode()
    {
        return productionMode;
    }

    public void SetProductionMode( ProductionMode mode )
    {
        productionMode = mode;
    }

    public int GetProductionNumber()
    {
        return productionNumber;
    }

    public void SetProductionNumber( int number )
    {
        productionNumber = Math.Max( 0, number );
    }

    /// <summary>
    /// The number can be edited except for endless production.
    /// </summary>
    public bool ProductionCountEnabled()
    {
        return productionMode != ProductionMode.ProduceInfinite;
    }

    public string GetOutputDisplayName()
    {
        if( isEquipment )
        {
            return Equipment.GetDescriptions()[output].GetDisplayName();
        }
        return GameState.GetDisplayNameOfResource( GetOutputResource() );
    }

    /// <summary>
    /// The cost of one batch on one line.
    /// </summary>
    public string GetCostText()
    {
        return Helper.GetResourceCostString( GetCosts() );
    }

    /// <summary>
    /// The cost of one batch, one resource per part, parts joined by separator.
    /// </summary>
    public string GetSingleItemCostText( string separator )
    {
        return string.Join( separator, GetCosts().Select( x => Helper.GetResourceCostString( x.resource, x.cost ) ) );
    }
}
