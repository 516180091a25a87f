using System;
using System.Linq;
using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// Lets BinaryFormatter read only the types that saves hold: the game's own, the engine's values
/// and the plain values and generic collections that hold them. A save file from elsewhere that
/// names any other type is refused before that type is made.
/// </summary>
public class SaveSerializationBinder : SerializationBinder
{
    public override Type BindToType(string assemblyName, string typeName)
    {
        Type type = Type.GetType(typeName + ", " + assemblyName);
        if (type == null || !IsSaveType(type))
        {
            throw new SerializationException("A save can't hold the type " + typeName);
        }
        return type;
    }

    private static bool IsSaveType(Type type)
    {
        if (type.IsArray)
        {
            return IsSaveType(type.GetElementType());
        }
        if (type.IsGenericType && !type.GetGenericArguments().All(IsSaveType))
        {
            return false;
        }
        return type.Assembly == typeof(SaveSerializationBinder).Assembly || type.Assembly == typeof(Color).Assembly ||
            type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime) || type == typeof(object) ||
            type.Namespace == "System.Collections.Generic";
    }
}
