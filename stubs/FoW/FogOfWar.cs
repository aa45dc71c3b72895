// Stand-in for the fog-of-war asset: no fog is drawn; the drawer keeps the fog data given to it and gives it back.
using UnityEngine;

namespace FoW
{
    public class FogOfWarDrawer
    {
        byte[] data;

        public byte[] GetSaveData()
        {
            return data;
        }

        public void Load(byte[] saved)
        {
            data = saved;
        }

        public void LoadSaveData(byte[] saved)
        {
            data = saved;
        }
    }

    public class FogOfWar : MonoBehaviour
    {
        static FogOfWar instance;

        public FogOfWarDrawer Drawer = new FogOfWarDrawer();

        public static FogOfWar current
        {
            get
            {
                if (instance == null)
                    instance = new GameObject("FogOfWar").AddComponent<FogOfWar>();
                return instance;
            }
        }
    }

    public class FogOfWarUnit : MonoBehaviour
    {
        public int OwnerID;
        public float radius;
        public LayerMask lineOfSightMask;
    }
}
