/// <summary>
/// Pairs a meal resource with a float time value, serializable.
/// </summary>
[System.Serializable]
public struct MealInfo 
{
    public Resource meal;
    public float time;

    public MealInfo(Resource meal, float time) 
    {
        this.meal = meal;
        this.time = time;
    }
}
