using UnityEngine;
using Obbenor.Game.IOC;

namespace Obbenor.Game.Unity
{
    /// 타운 영역을 표시하는 클래스
    /// 실제 맵과 연결되있기 때문에 Town Scene에서 맵이 테스트 되야 올바르게 출력할 수 있다.
    public class TownOutline : MonoBehaviour
    {
        public GameObject GroundTouchPrefab;
        public GameObject GroundTOuchPrefabOutside;
        private GameObject objectToRescale;
        /// <summary>
        /// The world size covered by each prefab at scale 1; dividing by it gives the scale.
        /// </summary>
        private const int PrefabSizeIn = 50;
        private const int PrefabSizeOut = 10;

        private static Context context { get { return MainContext.Instance; } }
        private readonly Vector3 AlignVec = new Vector3(2.5f, 0.0f, 2.5f);

        /// 입력된 두 점을 잇는 사각형을 겹쳐서 출력
        /// 하늘에서 봤을 때 내각 하단과 외각 하단이 겹쳐 보이지 않게
        /// bottomLeft, topRight 두 입력점 중에 inside가 true일 때는 topRight가 고정점으로 잡히고 
        /// inside가 false일 때는 bottomLeft가 고정점으로 잡히게 함
        public void ShowSquare(Vector3 bottomLeft, Vector3 topRight, bool inside = true)
        {            
            // The inner square is pulled in by 2.5 on x and z; for example, a topRight of
            // (100,0,100) becomes (97.5,0,97.5).
            if (inside) topRight -= AlignVec;
      
            int size = inside ? PrefabSizeIn : PrefabSizeOut;
            objectToRescale = inside ? GroundTouchPrefab : GroundTOuchPrefabOutside;                        

            Vector3 corner1 = new Vector3(bottomLeft.x, 0.0f, topRight.z);
            Vector3 corner2 = new Vector3(topRight.x, 0.0f, bottomLeft.z);

            // Width is the x span and height is the z span; for example, a 0 to 100 inner span
            // with size 50 gives a scale of 2 in each direction.
            float width = (corner1 - topRight).magnitude;
            float height = (corner2 - topRight).magnitude;

            objectToRescale.transform.localScale = new Vector3(width / size, 1f, height / size);
            // The outline is placed at topRight, so the prefab's pivot must be at that corner.
            objectToRescale.transform.position = topRight;
        }
    }
}
