using UnityEngine;

/// <summary>
/// Moves the object's local Y back and forth between minY and maxY forever, easing with SmoothDamp;
/// speedMultiplier is passed as the smooth time, so larger values move slower.
/// </summary>
public class BobUpAndDownAnim : MonoBehaviour
{
  public float maxY = 100.0f;
  public float minY;
  public bool isGoingUp;

  public float speedMultiplier = 1f;
 
  Vector3 velocity = Vector3.zero;

  void Update()
  {
    if (isGoingUp)
    {
      // The shared velocity carries over when direction flips, so the turn eases instead of
      // snapping.
      transform.localPosition = Vector3.SmoothDamp(transform.localPosition, new Vector3(transform.localPosition.x, maxY, transform.localPosition.z), ref velocity, speedMultiplier);

      // When the platform gets close enough to its highest destination, we turn around!
      if (transform.localPosition.y >= maxY - .1f)
      {
        isGoingUp = false;
      }
    } 
    else 
    {
      transform.localPosition = Vector3.SmoothDamp(transform.localPosition, new Vector3(transform.localPosition.x, minY, transform.localPosition.z), ref velocity, speedMultiplier);

      // When the platform gets close enough to its lowest destination, we turn around!
      if (transform.localPosition.y <= minY + .1f)
      {
        isGoingUp = true;
      }
    }
  }
}
