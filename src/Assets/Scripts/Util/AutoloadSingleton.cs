/*
 * Gives each subclass one shared instance through Instance. An existing scene object is reused;
 * otherwise a prefab is loaded through AutoloadSingletoneFactory and kept across scene loads.
 * Subclasses that override Awake must call base so CheckInstance records the object.
 */
using UnityEngine;

/// <summary>
/// Inherite and set to AutoloadSingletone Factory.
/// </summary>
public class AutoloadSingleton<Type> : MonoBehaviour where Type : AutoloadSingleton<Type>
{
    private static Type instance;

    public static Type Instance
    {
        get
        {
            if(instance == null)
            {
                var getInstanceResult = GetInstance();
                if(!getInstanceResult)
                {
                    return null;
                }
            }
            return instance;
        }
    }

    protected virtual void Awake()
    {
        CheckInstance();
    }

    private static bool GetInstance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<Type>();

            if (instance != null)
            {
                return true;
            }

            // The field stays null here. It is filled when the new prefab's Awake runs
            // CheckInstance during instantiation, so the prefab must be active and carry the Type
            // component.
            var go = AutoloadSingletoneFactory.LoadInstance<Type>();
            if (go != null)
            {
                DontDestroyOnLoad(go);
            }
        }
        return true;
    }

    protected bool CheckInstance()
    {
        if(instance == null)
        {
            instance = this as Type;

            return true;
        }
        else if(Instance == this)
        {
            return true;
        }

        return false;
    }

    public static void DestoryInstance()
    {
        var oldInstance = Instance;

        Destroy(oldInstance.gameObject);
    }
}
