/*
 * A name node that is also a parent scope. Child name nodes register here by GameObject name, and
 * Get and GetGameObject walk a name path one element per nested scope, returning null at the first
 * missing step. Names must be unique within a scope, since a later child with the same name
 * replaces the earlier one.
 */
using UnityEngine;
using System.Collections.Generic;

public class UINameSpliteNode : UINameNode, INameSpliteNode
{
	private INameSpliteNode m_Parent;
	Dictionary<string, UINameNode> m_dictNameNode = new Dictionary<string, UINameNode>();

	public INameSpliteNode NameParent { get { return m_Parent; } }

	public void AddChild(UINameNode nameNode)
	{
		if (nameNode != null)
		{
			m_dictNameNode[nameNode.name] = nameNode;
		}
	}

	public void RemoveChild(UINameNode nameNode)
	{
		if (nameNode != null)
		{
			m_dictNameNode.Remove(nameNode.name);
		}
	}

	public UINameNode GetNext(string szNext)
	{
		if (!m_dictNameNode.ContainsKey(szNext))
			return null;
		return m_dictNameNode[szNext];
	}

	//objs.Length > 0
	public T Get<T>(string[] aObjs, int nNowIdx) where T : Component
	{
		// For [Bag, Grid, Btn] from index 0, Bag and Grid must be split nodes. Btn, the last name,
		// may be any name node, and its component T is returned.
		if (aObjs.Length-1 > nNowIdx)
		{
			{
				UINameSpliteNode cSpliteObj =GetNext( aObjs[nNowIdx]) as UINameSpliteNode;
				if (cSpliteObj == null)
					return null;
				return cSpliteObj.Get<T>(aObjs, nNowIdx + 1);
			}
		}
		else
		{
			UINameNode cNameObj = GetNext(aObjs[nNowIdx]);
			if (GetNext(aObjs[nNowIdx]) == null)
				return null;
			return cNameObj.GetComponent<T>();
		}
	}


    public GameObject GetGameObject(string[] aObjs, int nNowIdx)
	{
		if (aObjs.Length - 1 > nNowIdx)
		{
			{
				UINameSpliteNode cSpliteObj = GetNext(aObjs[nNowIdx]) as UINameSpliteNode;
				if (cSpliteObj == null)
					return null;
				return cSpliteObj.GetGameObject(aObjs, nNowIdx + 1);
			}
		}
		else
		{
			UINameNode cNameObj = GetNext(aObjs[nNowIdx]);
			if (GetNext(aObjs[nNowIdx]) == null)
				return null;
			return cNameObj.gameObject;
		}
	}
}
