/*
 * Wraps the GameObject.Instantiate overloads for UI objects. Each copy is renamed to the
 * original's name plus a suffix, then passed to BaseEventCreater.CreateAll and
 * UINameNode.SetAllNameNode so its events and name nodes are bound. The overloads taking only an
 * original and a suffix also put the copy beside the original, under the same parent with the same
 * local position, scale and rotation.
 */
using UnityEngine;
using System;

public static class UIObject 
{

	private static void SetInstantiateObjTransform(Transform original, Transform instantiate)
	{
		// worldPositionStays false keeps local values, which the next lines then set to the
		// original's.
		instantiate.SetParent(original.parent, false);
		instantiate.localPosition = original.localPosition;
		instantiate.localScale = original.localScale;
		instantiate.localEulerAngles = original.localEulerAngles;
	}
	
	private static void OnGameObjectInstantiateFinish(GameObject original, GameObject instantiate, string szExt)
	{
		// + binds tighter than ??, so this is (original.name + szExt) ?? string.Empty; a null
		// szExt just leaves the original's name.
		instantiate.name = original.name + szExt ?? string.Empty;
        // Runs after renaming, so a root name node registers with its parent scope under the new
        // name.
        BaseEventCreater.CreateAll(instantiate);
		// Re-resolves each name node's parent scope in the copy, so its nodes register with the
		// copy's scopes.
		UINameNode.SetAllNameNode(instantiate);
	}

	//common use override
	public static T Instantiate<T>(T original, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation, string szExt) where T : UnityEngine.Component
	{
		// Position and rotation are in world space; the copy has no parent.
		T nTransform = GameObject.Instantiate<T>(original, position, rotation);
		OnGameObjectInstantiateFinish(original.gameObject, nTransform.gameObject, szExt);
		return nTransform;
	}
	public static T Instantiate<T>(T original, UnityEngine.Transform parent, bool worldPositionStays, string szExt) where T : UnityEngine.Component
	{
		// worldPositionStays true keeps the original's world transform under the new parent; false
		// keeps its local values.
		T nTransform = GameObject.Instantiate<T>(original, parent, worldPositionStays);
		OnGameObjectInstantiateFinish(original.gameObject, nTransform.gameObject, szExt);
		return nTransform;
	}
	public static T Instantiate<T>(T original, UnityEngine.Transform parent, string szExt) where T : UnityEngine.Component
	{
		// The copy keeps the original's world transform under the given parent.
		T nTransform = GameObject.Instantiate<T>(original, parent);
		OnGameObjectInstantiateFinish(original.gameObject, nTransform.gameObject, szExt);
		return nTransform;
	}
	public static T Instantiate<T>(T original, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation, UnityEngine.Transform parent, string szExt) where T : UnityEngine.Component
	{
		T nTransform = GameObject.Instantiate<T>(original, position, rotation, parent);
		OnGameObjectInstantiateFinish(original.gameObject, nTransform.gameObject, szExt);
		return nTransform;
	}
	public static T Instantiate<T>(T original, string szExt) where T : UnityEngine.Component
	{
		T nTransform = GameObject.Instantiate<T>(original);
		// With no parent or position given, the copy takes the original's parent and local transform.
		SetInstantiateObjTransform(original.transform, nTransform.transform);
		OnGameObjectInstantiateFinish(original.gameObject, nTransform.gameObject, szExt);
		return nTransform;
	}
	

	/// <summary>
	/// The parent argument is passed to Instantiate; the copy ends up under the given
	/// parent.
	/// </summary>
	public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent, string szExt)
	{
		GameObject nGameObject = GameObject.Instantiate<GameObject>( original, position, rotation, parent);
		OnGameObjectInstantiateFinish(original, nGameObject, szExt);
		return nGameObject;
	}
	public static GameObject Instantiate(GameObject original, Transform parent, string szExt)
	{
		GameObject nGameObject = GameObject.Instantiate<GameObject>(original, parent);
		OnGameObjectInstantiateFinish(original, nGameObject, szExt);
		return nGameObject;
	}
	public static GameObject Instantiate(GameObject original, string szExt)
	{
		GameObject nGameObject = GameObject.Instantiate<GameObject>(original);
		// With no parent or position given, the copy takes the original's parent and local transform.
		SetInstantiateObjTransform(original.transform, nGameObject.transform);
		OnGameObjectInstantiateFinish(original, nGameObject, szExt);
		return nGameObject;
	}
	public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, String szExt)
	{
		// Position and rotation are in world space; the copy has no parent.
		GameObject nGameObject = GameObject.Instantiate<GameObject>(original, position, rotation);
		OnGameObjectInstantiateFinish(original, nGameObject, szExt);
		return nGameObject;
	}
	public static GameObject Instantiate(GameObject original, Transform parent, bool instantiateInWorldSpace, string szExt)
	{
		// instantiateInWorldSpace true keeps the world transform; false keeps the local values
		// under the parent.
		GameObject nGameObject = GameObject.Instantiate<GameObject>(original, parent, instantiateInWorldSpace);
		OnGameObjectInstantiateFinish(original, nGameObject, szExt);
		return nGameObject;
	}
}
