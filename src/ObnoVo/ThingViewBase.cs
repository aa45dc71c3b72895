global using AniData = ObnoVo.NpcAnimations.AniData;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// The scene object of a thing. Headless it keeps the state the game reads back (icon,
	/// light) and draws nothing.
	/// </summary>
	public class ThingViewBase : MonoBehaviour
	{
		public Thing BindThing { get; private set; }
		public string Icon { get; private set; }
		public bool LightOn { get; private set; }

		public void Init(Thing t)
		{
			BindThing = t;
			OnInit(t);
		}

		protected virtual void OnInit(Thing t)
		{
		}

		public void PickUp()
		{
			OnPickUp();
		}

		protected virtual void OnPickUp()
		{
		}

		public void Render(float dt)
		{
			OnUpdate(dt);
		}

		protected virtual void OnUpdate(float dt)
		{
		}

		public void SetIcon(string icon)
		{
			Icon = icon;
		}

		public void RemoveIcon()
		{
			Icon = null;
		}

		public void TrunOnLight()
		{
			LightOn = true;
		}

		public void TrunOffLight()
		{
			LightOn = false;
		}
	}
}
