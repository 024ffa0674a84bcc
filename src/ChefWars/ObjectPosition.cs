/*
 * Places a sprite and scales it uniformly so it fits inside targetWidth by targetHeight.
 */
using UnityEngine;

namespace ChefWars
{
  [RequireComponent(typeof(SpriteRenderer))]
  public class ObjectPosition : MonoBehaviour
  {
    public bool isPlacementPriority;
    public ObjectPositionType objectPositionType;
    public float targetHeight = 1;
    public float targetWidth = 1;

    public void AssignSprite(Sprite sprite)
    {
      SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
      spriteRenderer.sprite = sprite;

      // Get the sprite's original size
      Bounds spriteSize = spriteRenderer.sprite.bounds;

      // recalculate the width
      float maxWidthScale = targetWidth / spriteSize.size.x;
      float maxHeightScale = targetHeight / spriteSize.size.y;
      float scale = maxHeightScale;

      // The smaller factor wins so both sides fit: a 2 by 4 sprite in a 1 by 1 box gives 0.5 and
      // 0.25, so 0.25, drawing it 0.5 by 1.
      if (maxWidthScale < maxHeightScale)
      {
        scale = maxWidthScale;
      }

      transform.localScale = new Vector3(scale, scale, scale);
    }
  }
}
