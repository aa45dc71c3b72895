/*
 * Gives a UI object a name path. It registers under its GameObject name with the nearest
 * INameSpliteNode above it, and its path joins names up the chain of UINameNode parents. Unity
 * calls OnTransformParentChanged on reparenting, and SetAllNameNode calls it across a hierarchy;
 * each call clears the cached path.
 */
using UnityEngine;
using System.Collections.Generic;

public class UINameNode : UIComponent
{
	string[] m_aryName;
	INameSpliteNode m_Parent;
	static List<UINameNode> m_lstNameNode = new List<UINameNode>();
	static List<string> m_lstName = new List<string>();

	public static void SetAllNameNode(GameObject obj)
	{
		obj.GetComponentsInChildren<UINameNode>(true, m_lstNameNode);
		for(int i = 0;i<m_lstNameNode.Count;++i)
		{
			m_lstNameNode[i].OnTransformParentChanged();
		}
	}

	public void OnTransformParentChanged()
	{
		//ui根节点遍历查找
		INameSpliteNode p = null;
		var cTransform = this.transform;
		if(cTransform.parent != null)
			p = cTransform.parent.GetComponentInParent(typeof(INameSpliteNode)) as INameSpliteNode;
		
		if(p != m_Parent)
		{
			if(m_Parent != null)
				m_Parent.RemoveChild(this);
			if(p != null)
				p.AddChild(this);
			m_Parent= p;
		}
		m_aryName = null;
	}
	
	void OnDestroy()
	{
		if(m_Parent != null)
		{
			m_Parent.RemoveChild(this);
		}
		m_Parent = null;
	}

	public string[] GetName()
	{
		if (m_aryName == null)
		{
			m_lstName.Clear();
			InsertNameIntoList();
			m_aryName = m_lstName.ToArray();
		}
		return m_aryName;
	}

	private void InsertNameIntoList()
	{
		if(m_Parent is UINameNode)
			((UINameNode)m_Parent).InsertNameIntoList();
		// Parents add their names first, so the array runs from outermost to this node.
		m_lstName.Add(name);
	}
}
