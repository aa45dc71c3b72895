using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Puts event senders on UI objects: on the object of a component, or on every named node of a
/// window.
/// </summary>
public static class BaseEventCreater
{
    private static List<UINameNode> s_lstNode = new List<UINameNode>();

    public static BaseEventSender Create(Component component)
    {
        BaseEventSender sender = component.GetComponent<BaseEventSender>();
        if (sender == null)
        {
            sender = component.gameObject.AddComponent<BaseEventSender>();
        }
        return sender;
    }

    public static void CreateAll(GameObject obj)
    {
        obj.GetComponentsInChildren<UINameNode>(true, s_lstNode);
        foreach (UINameNode node in s_lstNode)
        {
            Create(node);
        }
        s_lstNode.Clear();
    }
}
