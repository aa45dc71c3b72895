namespace ObnoVo
{
	/// <summary>
	/// The look of a plant: cutting, glow and size. Headless, it keeps the state only.
	/// </summary>
	public class PlantView
	{
		public PlantThing Plant { get; private set; }
		public bool Cutting { get; private set; }
		public bool Glow { get; private set; }
		public float Size { get; private set; }

		public PlantView(PlantThing plant)
		{
			Plant = plant;
			Glow = plant.GlowPlant;
		}

		public void BeginCut()
		{
			Cutting = true;
		}

		public void CutEnd()
		{
			Cutting = false;
		}

		public void ShowGlow()
		{
			Glow = true;
		}

		public void UpdateSize(float size)
		{
			Size = size;
		}
	}
}
