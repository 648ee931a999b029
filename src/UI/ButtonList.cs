/*
 * Pairs a fixed pool of buttons with a list of objects by index, shows the paired buttons and
 * hides the rest, then finds a button by its object. Initialize must run before GetButton, because
 * Initialize builds the lookup table.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using UnityEngine;

namespace Obbenor.Game.UI
{
  public class ButtonList : MonoBehaviour
  {
    public List<Button> Buttons;

    private Dictionary<System.Object, Button> buttonAssociations;
    public ButtonList()
    {
    }

    public void Initialize<T>(List<T> associatedObjects)
    {
      if (associatedObjects.Count > Buttons.Count)
      {
        throw new Exception("Not enough buttons in list");
      }

      buttonAssociations = new Dictionary<System.Object, Button>(associatedObjects.Count);

      for (int i = 0; i < Buttons.Count; ++i)
      {
        if (i < associatedObjects.Count)
        {
          // Add throws on a duplicate object, and any buttons before it are already shown when it
          // does.
          buttonAssociations.Add(associatedObjects[i], Buttons[i]);
          Buttons[i].gameObject.SetActive(true);
        }
        else
        {
          Buttons[i].gameObject.SetActive(false);
        }
      }
    }

    public Button GetButton(System.Object associatedObject)
    {
      if(buttonAssociations.ContainsKey(associatedObject))
      {
        return buttonAssociations[associatedObject];
      }

      return null; 
    }
  }
}
