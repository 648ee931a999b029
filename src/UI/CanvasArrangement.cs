/*
 * Keeps a world-space canvas lined up with a tracked object, or with a focus point, as seen from
 * the main camera. Start picks the world camera for the current simulation mode and hooks
 * SetPosition to that camera's updates; in home mode it also hooks home-site updates. OnDestroy
 * removes those handlers. SetPosition casts the camera ray through the target's screen point and
 * moves the canvas to where that ray meets the canvas's own plane.
 */
using UnityEngine;
using Obbenor.Game.Unity;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;

namespace Obbenor.Game.UI
{
  public class CanvasArrangement : MonoBehaviour
  {
    public PhysicalObject PhysicalModel;
    public GameObject PhysicalGameObject;
    public Transform CanvasObject;

    private WorldCamera worldCamera;
    private static Context context
    {
      get { return MainContext.Instance;  }
    }
    private HomeSiteManager homeSiteManager
    {
      get { return context.GetInstance<HomeSiteManager>(true); }
    }
    private VisitSiteManager visitSiteManager
    {
      get { return context.GetInstance<VisitSiteManager>(true); }
    }
    private SimulationManager simulationManager
    {
      get { return context.GetInstance<SimulationManager>(true); }
    }

    private CombatUIManager combatUIManager
    {
      get { return context.GetInstance<CombatUIManager>(true); }
    }

    /// <summary>
    /// When true, SetPosition runs even while the canvas is inactive in the hierarchy.
    /// </summary>
    public bool DoArrangeInvisibleState = false;

    private void Start()
    {
      if(simulationManager.Mode == SimulationManager.SimMode.Home)
      {
        worldCamera = homeSiteManager.WorldCamera;
        homeSiteManager.UpdatedHomeSite += SetPosition;
        // Stored so that OnDestroy unsubscribes from the home-site manager only when it
        // subscribed.
        isHomeSite = true;
      }
      else if(simulationManager.Mode == SimulationManager.SimMode.Combat)
      {
        worldCamera = combatUIManager.WorldCamera;
        isHomeSite = false;
      }
      else if(simulationManager.Mode == SimulationManager.SimMode.Visit)
      {
        worldCamera = visitSiteManager.WorldCamera;
      }

      worldCamera.UpdateCameraCallback += SetPosition;
      // Places the canvas once right away instead of waiting for the first camera update.
      SetPosition();
    }

    protected void OnDestroy()
    {
      if(worldCamera != null)
      {
        worldCamera.UpdateCameraCallback -= SetPosition;
      }

      if(isHomeSite && homeSiteManager != null)
      {
        homeSiteManager.UpdatedHomeSite -= SetPosition;
      }
    }

    private bool IsAnythingVisible()
    {
      if(!CanvasObject.gameObject.activeInHierarchy)
        return false;

      return true;
    }

    private bool focusOnPosition;
    private Vector3 focusPosition;
    private bool isHomeSite;

    /// <summary>
    /// Once set, the focus point is used whenever neither PhysicalModel's visual object nor
    /// PhysicalGameObject is present, and it also lets an inactive object still be arranged.
    /// Nothing in this class clears the flag.
    /// </summary>
    public void SetFocusingPosition(Vector3 focusPosition)
    {
      focusOnPosition = true;
      this.focusPosition = focusPosition;
    }

    public void SetPosition()
    {
      if(!DoArrangeInvisibleState && !IsAnythingVisible())
        return;

      GameObject physicalObject = (PhysicalModel != null ? PhysicalModel.VisualObject : null);
      
      if(physicalObject == null)
      {
        physicalObject = PhysicalGameObject;
        if(physicalObject == null && !focusOnPosition)
          return;
      }

      Vector3 physicalObjectPosition = Vector3.zero;
      if(physicalObject != null)
      {
        physicalObjectPosition = physicalObject.transform.position;
      }
      else if(focusOnPosition)
      {
        physicalObjectPosition = focusPosition;
      }

      if((physicalObject && physicalObject.activeInHierarchy) || focusOnPosition)
      {
        // A canvas more than 30% of the view past any screen edge is left where it is.
        Vector2 viewport = Camera.main.WorldToViewportPoint(CanvasObject.position);
        if(viewport.x > 1.3f || viewport.x < -0.3f || viewport.y > 1.3f || viewport.y < -0.3f)
          return;
        
        // Find the point of intersection on the plane that passes through Canvas's position 
        // and has a normal equal to the forwards direction of the canvas.
        
        Vector3 physicalObjectScreenPosition = Camera.main.WorldToScreenPoint(physicalObjectPosition);
        // The round trip through screen space yields the camera ray that passes through the
        // target.
        Ray physicalObjectScreenRay = Camera.main.ScreenPointToRay(physicalObjectScreenPosition);
        
        // Vector direction for the ray from screen to object
        // The calculations depended on this vector to be normalized
        Vector3 rayDir = physicalObjectScreenRay.direction;
        rayDir.Normalize();
        
        // Get the translated position from camera to canvasObject via dot product of both vector
        float scaleOfProjectedRay = Vector3.Dot(CanvasObject.forward, CanvasObject.position);
        scaleOfProjectedRay -= Vector3.Dot(CanvasObject.forward, physicalObjectScreenRay.origin);
        // Ray-plane intersection: t = (n·p − n·o) / (n·d), where n is the canvas forward, p the
        // canvas position, o the ray origin and d the unit direction. Worked example: n = (0,0,1),
        // p.z = 10, o.z = 0 and d = (0,0,1) give t = 10.
        scaleOfProjectedRay /= Vector3.Dot(CanvasObject.forward, rayDir);
        
        // Move CanvasPlane to this projected ray
        CanvasObject.position = physicalObjectScreenRay.origin + rayDir * scaleOfProjectedRay;
      }
    }
  }
}
