using UnityEngine;

/// <summary>
/// Asset that checks the OneLine attribute on a list declared in an abstract base and reached
/// through a serializable subclass.
/// </summary>
[CreateAssetMenu(menuName = "OneLine/ExtendedClassTest")]
public class ExtendedClassTest : ScriptableObject
{
    [SerializeField] private NestedClass root;

    [System.Serializable]
    public class NestedClass : BaseClass
    {
        
    }

    [System.Serializable]
    public abstract class BaseClass
    {
        [OneLine.OneLine] public System.Collections.Generic.List<Vector2> list;
    }
}

/// <summary>
/// Same check as above, but the list element type comes from a generic base closed over Vector2.
/// </summary>
[CreateAssetMenu(menuName = "OneLine/ExtendedGenericTest")]
public class ExtendedGenericTest : ScriptableObject
{
    [SerializeField] private ChildClass root;

    [System.Serializable]
    public class ChildClass : BaseClass<Vector2>
    {
        
    }

    [System.Serializable]
    public abstract class BaseClass<T>
    {
        [OneLine.OneLine] public System.Collections.Generic.List<T> list;
    }
}
