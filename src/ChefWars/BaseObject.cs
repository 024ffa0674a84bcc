/*
 * Holds a base's character and object slots, can replace its sprite, and reports whether any
 * character slot would still accept a given chef.
 */
using UnityEngine;
using Wellador;

namespace ChefWars
{
  public class BaseObject : MonoBehaviour
  {
    public CharacterPosition[] characterPositions;
    public ObjectPosition[] objectPositions;

    public void Setup(Sprite sprite)
    {
      // A null sprite keeps whatever sprite is already set.
      if (sprite == null)
      {
        return;
      }

      SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
      spriteRenderer.sprite = sprite;
    }

    public bool AreThereValidChefPositions(string chefId)
    {
      foreach (CharacterPosition cp in characterPositions)
      {
        if (cp.CanAssignChef(chefId))
        {
          return true;
        }
      }

      return false;
    }
  }
}
