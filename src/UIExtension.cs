/*
 * GameObject extension helpers. AddMissingComponent returns an existing component of a type or
 * adds one. The UI variants do the same, or always add, and then pass the component to
 * BaseEventCreater.Create. SetActiveEx changes the active state only when it differs.
 */
using UnityEngine;

public static class UIExtension
{
    public static T AddMissingComponent<T>(this GameObject obj) where T : Component
    {
        T nComponent = obj.GetComponent<T>();
        if(nComponent == null)
        {
            nComponent = obj.AddComponent<T>();
        }
        return nComponent;
    }

    public static Component AddMissingComponent(this GameObject obj, System.Type componentType)
    {
        Component nComponent = obj.GetComponent(componentType);
        if(nComponent == null)
        {
            nComponent = obj.AddComponent(componentType);
        }
        return nComponent;
    }

    public static T AddMissingUIComponent<T>(this GameObject obj) where T:Component
    {
        T nComponent = obj.GetComponent<T>();
        if(nComponent == null)
        {
            nComponent = obj.AddComponent<T>();
        }

        // Create runs even when the component already existed, not only for newly added ones.
        BaseEventCreater.Create(nComponent);
        return nComponent;
    }

    public static Component AddMissingUIComponent(this GameObject obj, System.Type componentType)
    {
        Component nComponent = obj.GetComponent(componentType);
        if(nComponent == null)
        {
            nComponent = obj.AddComponent(componentType);
        }
        BaseEventCreater.Create(nComponent);
        return nComponent;
    }

    public static T AddUIComponent<T>(this GameObject obj) where T:Component
    {
        // Always adds a new component, even if one of this type is already present.
        T nComponent = obj.AddComponent<T>();
        BaseEventCreater.Create(nComponent);
        return nComponent;
    }

    public static Component AddUIComponent(this GameObject obj, System.Type componentType)
    {
        Component nComponent = obj.AddComponent(componentType);
        BaseEventCreater.Create(nComponent);
        return nComponent;
    }


    //if setActive -> true
    public static bool SetActiveEx(this GameObject obj, bool isActive)
    {
        // Compares activeSelf, so an object under an inactive parent can still be switched and
        // report true.
        if(obj.activeSelf == isActive)
            return false;
        obj.SetActive(isActive);
        return true;
    }
}
