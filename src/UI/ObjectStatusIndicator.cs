/*
 * Base class for indicators attached to a world object's visual. Initialize lifts an optional
 * child object above the combined renderer bounds, while subclasses supply UpdateStatus and may
 * override the collider and death hooks.
 */
using Obbenor.Game;
using Obbenor.Game.Unity;
using UnityEngine;

namespace Obbenor.Game.UI
{
	public abstract class ObjectStatusIndicator : MonoBehaviour
	{
		public abstract void UpdateStatus(float deltaSeconds);
		public GameObject ObjectToSetToMeshHeight;

		public virtual void Initialize(GameObject visualObject, World.WorldObject worldObject, bool firstTime = true)
		{
			if (ObjectToSetToMeshHeight != null)
			{
				// A default Bounds is centred at the origin with zero size, so the origin is
				// always included. With no renderers, max.y is 0 and the object sits at y 1; a
				// mesh top at 4.2 gives 5.2.
				Bounds completeBound = new Bounds();
				Renderer[] renderers = visualObject.GetComponentsInChildren<Renderer>();
				for (int i = 0; i < renderers.Length; i++)
				{
					completeBound.Encapsulate(renderers[i].bounds);
				}
				Vector3 position = ObjectToSetToMeshHeight.transform.localPosition;
				position.y = completeBound.max.y + 1.0f;
				ObjectToSetToMeshHeight.transform.localPosition = position;
			}
		}

		public virtual void InitializedCollider(Collider collider)
		{
		}

		public virtual void OnDeath()
		{
		}
	}
}
