using System;

/// <summary>
/// Two values kept together; saved with the objects that hold it.
/// </summary>
[Serializable]
public class Pair<T0, T1>
{
    public T0 first;
    public T1 second;

    public Pair( T0 first, T1 second )
    {
        this.first = first;
        this.second = second;
    }
}
